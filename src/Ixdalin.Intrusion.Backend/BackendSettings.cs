using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Ixdalin.Intrusion.Rps.Integration.Configuration;

namespace Ixdalin.Intrusion.Backend
{
    /// <summary>
    ///     The settings of the back end, as appsettings.json gives them.
    /// </summary>
    public class BackendSettings
    {
        /// <summary>
        ///     The RPS API endpoint.
        /// </summary>
        public RpsApiEndpoint RpsApiEndpoint { get; set; } = new RpsApiEndpoint();

        /// <summary>
        ///     The synchronization options.
        /// </summary>
        public RpsApiOptions RpsApiOptions { get; set; } = new RpsApiOptions();

        /// <summary>
        ///     The ids of the panels enabled for the export of users.
        /// </summary>
        public List<Guid> EnabledPanels { get; set; } = new List<Guid>();

        /// <summary>
        ///     Reads the settings from a JSON file.
        /// </summary>
        /// <param name="path">The file path.</param>
        public static BackendSettings Load(string path)
        {
            return JsonSerializer.Deserialize<BackendSettings>(File.ReadAllText(path), JsonSerializerOptions.Web);
        }
    }
}
