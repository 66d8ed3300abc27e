using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Rps.Integration.Synchronizer
{
    /// <summary>
    ///     Synchronizes the panels from RPS into the repository.
    /// </summary>
    public interface IRpsPanelSynchronizer
    {
        /// <summary>
        ///     Runs the synchronization once.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task SynchronizeAsync(CancellationToken cancellationToken);
    }
}
