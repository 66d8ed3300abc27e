using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.Intrusion.Domain.Common;

namespace Ixdalin.Intrusion.Rps.Integration.Provider
{
    /// <summary>
    ///     An <see cref="IPanelCapabilitiesProvider"/> implementation for RPS panels. Provides a list of supported panels.
    /// </summary>
    internal class PanelCapabilityProvider : IPanelCapabilitiesProvider
    {
        /// <summary>
        /// The key uses the default case-sensitive string comparer, so a lookup must match exactly:
        /// "B9512G" finds an entry, "b9512g" does not.
        /// </summary>
        private readonly Dictionary<string, PanelCapabilities> _panelTypeCapabilities;

        /// <summary>
        ///     Default Constructor.
        /// </summary>
        public PanelCapabilityProvider()
        {
            // When you add a type, keep the key equal to the name passed to PanelCapabilities. The
            // initializer calls Add, so a duplicate key throws ArgumentException at construction.
            _panelTypeCapabilities = new Dictionary<string, PanelCapabilities>
            {
                {
                    "B9512G",
                    new PanelCapabilities(
                        "B9512G",
                        2000, // Max USers
                        32, // Max Partitions
                        14, // Max RemoteKeypads with RFID Reader supported
                        32 // Max OutputGroups
                    )
                },
                {
                    "B8512G",
                    new PanelCapabilities(
                        "B8512G",
                        500, // Max USers
                        8, // Max Partitions
                        14, // Max RemoteKeypads with RFID Reader supported
                        8 // Max OutputGroups
                    )
                },
                {
                    "B6512",
                    new PanelCapabilities(
                        "B6512",
                        100, // Max USers
                        6, // Max Partitions
                        14, // Max RemoteKeypads with RFID Reader supported
                        6 // Max OutputGroups
                    )
                },
                {
                    "B5512",
                    new PanelCapabilities(
                        "B5512",
                        50, // Max USers
                        4, // Max Partitions
                        14, // Max RemoteKeypads with RFID Reader supported
                        4 // Max OutputGroups
                    )
                },
                {
                    "B4512",
                    new PanelCapabilities(
                        "B4512",
                        32, // Max USers
                        2, // Max Partitions
                        14, // Max RemoteKeypads with RFID Reader supported
                        2 // Max OutputGroups
                    )
                },
                {
                    "B3512",
                    new PanelCapabilities(
                        "B3512",
                        10, // Max USers
                        1, // Max Partitions
                        14, // Max RemoteKeypads with RFID Reader supported
                        2 // Max OutputGroups
                    )
                }
            };
        }

        /// <inheritdoc cref="IPanelCapabilitiesProvider.GetAll"/>
        public IReadOnlyList<PanelCapabilities> GetAll()
        {
            // This returns a read-only wrapper over a new list, so callers cannot change the
            // table. Dictionary does not guarantee enumeration order.
            return _panelTypeCapabilities.Values.ToList().AsReadOnly();
        }

        /// <inheritdoc cref="IPanelCapabilitiesProvider.GetPanelCapabilities"/>
        public PanelCapabilities GetPanelCapabilities(string typeName)
        {
            // A null typeName makes TryGetValue throw ArgumentNullException before the
            // unknown-type check runs.
            if (!_panelTypeCapabilities.TryGetValue(typeName, out var capabilities))
            {
                throw new ArgumentException($"Panel type: {typeName} unknown", nameof(typeName));
            }

            return capabilities;
        }
    }
}
