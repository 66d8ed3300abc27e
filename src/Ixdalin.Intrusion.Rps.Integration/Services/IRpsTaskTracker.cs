using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Rps.Integration.Services
{
    /// <summary>
    ///     An Rps API task tracker.
    /// </summary>
    public interface IRpsTaskTracker
    {
        /// <summary>
        ///     Waits until the task with given <paramref name="taskId"/> is completed or the <see cref="Configuration.RpsApiOptions.TaskMaxWaitTime"/> expired.
        /// </summary>
        /// <param name="panelId">The id of the panel the task is running on.</param>
        /// <param name="taskId">The task id including the server and panel part (Ex. the complete scheduled task id [1238888-PNLIDD-12345-55665588)].</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task WaitAsync(Guid panelId, string taskId, CancellationToken cancellationToken);
    }
}
