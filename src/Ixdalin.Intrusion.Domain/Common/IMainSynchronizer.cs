using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Domain.Common
{
    /// <summary>
    ///     Synchronizes the panels between the back end and the system that holds them.
    /// </summary>
    public interface IMainSynchronizer
    {
        /// <summary>
        ///     Imports the panels with their users into the repository.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task ImportAsync(CancellationToken cancellationToken);

        /// <summary>
        ///     Exports the changes of the panels' users.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task ExportAsync(CancellationToken cancellationToken);
    }
}
