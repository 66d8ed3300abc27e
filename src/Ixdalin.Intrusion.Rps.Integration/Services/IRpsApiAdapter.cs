using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;

namespace Ixdalin.Intrusion.Rps.Integration.Services
{
    /// <summary>
    ///     An RPS IIS adapter. Provides extended functionality by providing result filtering or batch control.
    /// </summary>
    public interface IRpsApiAdapter
    {
        /// <summary>
        ///     <code>TRUE</code> if the rps IIS api is accessibly, otherwise <code>FALSE</code>.
        /// </summary>
        bool IsApiAvailable { get; }

        /// <summary>
        ///     Gets all panels.
        /// </summary>
        /// <param name="includingUsers">If true, all users will be read. Default is false.</param>
        /// <param name="cancellationToken">The cancellation token. Optional.</param>
        /// <returns>An enumerable of intrusion panels.</returns>
        Task<IEnumerable<IntrusionPanel>> GetAllPanelsAsync(bool includingUsers = false, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Returns the number of not yet executed panel tasks.
        /// </summary>
        /// <param name="panelId">The panel id.</param>
        /// <param name="cancellationToken">The cancellation token. <br/> If not passed, the default timeout will be used.</param>
        /// <returns>Returns the number of remaining tasks</returns>
        Task<int> GetNumPendingScheduledTasksAsync(Guid panelId, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Retrieves all the users within the given panel.<br/>
        ///     Does not load any profile related information.<br/>
        ///     See <seealso cref="IntrusionUser"/>
        /// </summary>
        /// <param name="panel">The panel.</param>
        /// <param name="cancellationToken">The cancellation token. <br/> If not passed, the default timeout will be used.</param>
        /// <returns>The panel users.</returns>
        Task<IEnumerable<IntrusionUser>> GetPanelUsersAsync(IntrusionPanel panel, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Updates or creates users in the given panel.
        /// </summary>
        /// <param name="panelId">The id of the panel the users belongs to.</param>
        /// <param name="users">The user(s) to update.</param>
        /// <param name="cancellationToken">The cancellation token. <br/> If not passed, the default timeout will be used.</param>
        Task UpdateUsersAsync(Guid panelId, IEnumerable<IntrusionUser> users, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Deletes the given users.
        /// </summary>
        /// <param name="panelId">The id of the panel the users belongs to.</param>
        /// <param name="users">The user(s) to delete.</param>
        /// <param name="updateRpsDbOnly">If True, the users are deleted only in the Rps database.</param>
        /// <param name="cancellationToken">The cancellation token. <br/> If not passed, the default timeout will be used.</param>
        Task DeleteUsersAsync(Guid panelId, IEnumerable<IntrusionUser> users, bool updateRpsDbOnly = false, CancellationToken cancellationToken = default);

        /// <summary>
        ///     Deletes all users.
        /// </summary>
        /// <param name="panelId">The panel id.</param>
        /// <param name="cancellationToken">The cancellation token. <br/> If not passed, the default timeout will be used.</param>
        Task DeleteAllUsersAsync(Guid panelId, CancellationToken cancellationToken = default);
    }
}
