namespace Ixdalin.Intrusion.Domain.Common
{
    /// <summary>
    ///     The synchronization state of a panel.
    /// </summary>
    public enum PanelStates
    {
        /// <summary>
        ///     The panel has changes not yet written to it.
        /// </summary>
        Outdated,

        /// <summary>
        ///     The panel holds all changes.
        /// </summary>
        Insync,

        /// <summary>
        ///     The panel is gone.
        /// </summary>
        Deleted
    }
}
