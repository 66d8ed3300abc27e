namespace Ixdalin.Intrusion.Domain.Common
{
    /// <summary>
    ///     The capabilities of a panel type.
    /// </summary>
    public class PanelCapabilities
    {
        /// <summary>
        ///     Creates the capabilities of a panel type.
        /// </summary>
        /// <param name="panelType">The panel type.</param>
        /// <param name="maxUsers">The max. number of users.</param>
        /// <param name="maxPartitions">The max. number of partitions (areas).</param>
        /// <param name="maxRemoteKeypads">The max. number of remote keypads with RFID reader.</param>
        /// <param name="maxOutputGroups">The max. number of output groups.</param>
        public PanelCapabilities(string panelType, int maxUsers, int maxPartitions, int maxRemoteKeypads, int maxOutputGroups)
        {
            PanelType = panelType;
            MaxUsers = maxUsers;
            MaxPartitions = maxPartitions;
            MaxRemoteKeypads = maxRemoteKeypads;
            MaxOutputGroups = maxOutputGroups;
        }

        /// <summary>
        ///     The panel type.
        /// </summary>
        public string PanelType { get; }

        /// <summary>
        ///     The max. number of users.
        /// </summary>
        public int MaxUsers { get; }

        /// <summary>
        ///     The max. number of partitions (areas).
        /// </summary>
        public int MaxPartitions { get; }

        /// <summary>
        ///     The max. number of remote keypads with RFID reader.
        /// </summary>
        public int MaxRemoteKeypads { get; }

        /// <summary>
        ///     The max. number of output groups.
        /// </summary>
        public int MaxOutputGroups { get; }
    }
}
