using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Rps.Integration.Synchronizer
{
    /// <summary>
    ///     Synchronizes the changed panel users from the repository to RPS.
    /// </summary>
    public interface IRpsPanelUserSynchronizer
    {
        /// <summary>
        ///     Runs the synchronization once.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task SynchronizeAsync(CancellationToken cancellationToken);
    }
}
