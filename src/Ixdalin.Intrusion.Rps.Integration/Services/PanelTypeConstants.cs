/*
 * Defines six panel device type identifiers as string constants, plus a collection holding the
 * same six values.
 */
using System.Collections.Generic;

namespace Ixdalin.Intrusion.Rps.Integration.Services
{
    internal static class PanelTypeConstants
    {
        public const string DeviceTypeId_B9512G = "B9512G";
        public const string DeviceTypeId_B8512G = "B8512G";
        public const string DeviceTypeId_B6512 = "B6512";
        public const string DeviceTypeId_B5512 = "B5512";
        public const string DeviceTypeId_B4512 = "B4512";
        public const string DeviceTypeId_B3512 = "B3512";

        /// <summary>
        /// Entries are literals matching the constants above, not references to them, so adding or
        /// renaming a type needs both places changed.
        /// </summary>
        public static IReadOnlyCollection<string> SupportedPanelTypes = new[]
        {
            "B9512G",
            "B8512G",
            "B6512",
            "B5512",
            "B4512",
            "B3512"
        };
    }
}
