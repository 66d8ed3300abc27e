using Ixdalin.Intrusion.Domain.Common;

namespace Ixdalin.Intrusion.Rps.Integration.Synchronizer
{
    /// <summary>
    ///     An Rps Synchronization class
    /// </summary>
    public interface IRpsSynchronizer : IMainSynchronizer
    {
        /// <summary>
        ///     True if the synchrinzer is ready to provide forward messages,
        /// </summary>
        bool IsReady { get; }
    }
}
