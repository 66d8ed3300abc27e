/*
 * Pushes pending panel-user changes from the repository's unit of work out to RPS panels. Changes
 * queued for panels missing from the enabled-panel list are rolled back first. Then the remaining
 * domain events are grouped by panel, and enabled panels with no events are marked Insync. Each
 * changed panel is processed in parallel, bounded by MaxSyncPanels, by sending user deletions,
 * additions and updates to the RPS adapter. Failed panels are rolled back, the rest is saved, and
 * successful panels are marked Insync; any failure or an offline API still ends in an exception
 * after the save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Domain.Events;
using Ixdalin.Intrusion.Domain.Events.IntrusionPanel;
using Ixdalin.Intrusion.Rps.Client.Models;
using Ixdalin.Intrusion.Rps.Integration.Configuration;
using Ixdalin.Intrusion.Rps.Integration.Exceptions;
using Ixdalin.Intrusion.Rps.Integration.Extensions;
using Ixdalin.Intrusion.Rps.Integration.Services;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Rps.Integration.Synchronizer
{
    /// <inheritdoc />
    internal class RpsPanelUserSynchronizer : IRpsPanelUserSynchronizer
    {
        private readonly ILogger<RpsPanelUserSynchronizer> _logger;
        private readonly IIntrusionRepository _repository;
        private readonly IRpsApiAdapter _rpsAdapter;
        private readonly IPanelStateService _panelStateService;
        private readonly IPanelsEnabledService _panelEnabledService;
        /// <summary>
        /// Upper bound on how many panels TaskExecutor processes at once, taken from
        /// RpsApiOptions.MaxSyncPanels.
        /// </summary>
        private readonly int _maxPanelSyncThreads;

        /// <summary>
        /// Constructor of the <see cref="RpsPanelUserSynchronizer" /> class.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="repository">Intrusion repository.</param>
        /// <param name="rpsAdapter">Intrusion adapter.</param>
        /// <param name="panelStateService">Panel state service.</param>
        /// <param name="panelEnabledService">Panel enabled service.</param>
        /// <param name="options">Rps api options.</param>
        public RpsPanelUserSynchronizer(
            ILogger<RpsPanelUserSynchronizer> logger,
            IIntrusionRepository repository,
            IRpsApiAdapter rpsAdapter,
            IPanelStateService panelStateService,
            IPanelsEnabledService panelEnabledService,
            RpsApiOptions options)
        {
            // options is checked on its own because only its MaxSyncPanels value is kept.
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _rpsAdapter = rpsAdapter ?? throw new ArgumentNullException(nameof(rpsAdapter));
            _panelStateService = panelStateService ?? throw new ArgumentNullException(nameof(panelStateService));
            _panelEnabledService = panelEnabledService ?? throw new ArgumentNullException(nameof(panelEnabledService));
            _maxPanelSyncThreads = options.MaxSyncPanels;
        }

        /// <inheritdoc />
        public async Task SynchronizeAsync(CancellationToken cancellationToken)
        {
            // Runs first, so the event collection in the next step sees the unit of work after the
            // disabled panels have been rolled back.
            await RevertChangesForNotEnabledPanelsAsync(cancellationToken);

            await SynchronizeUsersIntoPanelsAsync(cancellationToken);
        }

        private async Task RevertChangesForNotEnabledPanelsAsync(CancellationToken cancellationToken)
        {
            var enabledPanelIds = await _panelEnabledService.GetAllAsync();
            // Takes the distinct panel Ids of all pending domain events and keeps those not in the
            // enabled list; ToList reads the events once, before any Rollback call in the loop.
            foreach (var panelId in _repository.UnitOfWork.CollectDomainEvents().ToList().Select(x => x.PanelId).Distinct().Where(x => !enabledPanelIds.Contains(x)))
            {
                _logger.LogWarning("Panel: {0} - Reverting all changes because panel is disabled", panelId);
                _repository.UnitOfWork.Rollback(panelId);
            }
        }

        private async Task SynchronizeUsersIntoPanelsAsync(CancellationToken cancellationToken)
        {
            // Events are collected once and shared by every panel task; each task filters them by
            // its own panel Id.
            var domainEvents = _repository.UnitOfWork.CollectDomainEvents().ToList();
            // Holds each panel Id with at least one pending event, e.g. events for A, A, B give
            // [A, B].
            var panels = domainEvents.Select(x => x.PanelId).Distinct().ToList();

            // Mark enabled panels without changes as insync
            await MarkPanelsInSyncAsync(panels);

            // With no pending events nothing is saved and no exception is thrown; only the Insync
            // marking above has run.
            if (panels.Count == 0)
            {
                return;
            }

            if (_rpsAdapter.IsApiAvailable)
            {
                // Batch(1) wraps each panel Id in its own one-element batch, so each task handles
                // exactly one panel through batch.First(); at most _maxPanelSyncThreads tasks run
                // at a time.
                var result = await TaskExecutor.ExecuteAsync(panels.Batch(1), batch => ProcessPanelAsync(batch.First(), domainEvents, cancellationToken), _maxPanelSyncThreads);

                foreach (var taskResult in result.Where(x => x.Success))
                {
                    _logger.LogInformation("Panel: {0} - Synchronized successfully", taskResult.PanelId);
                }

                foreach (var taskResult in result.Where(x => !x.Success))
                {
                    // Prefers the inner exception when the failure is wrapped, and falls back to
                    // the recorded exception when there is no inner one.
                    var exception = taskResult.Exception?.InnerException ?? taskResult.Exception;
                    _logger.LogWarning(exception, "Panel: {0} - Reverting all changes, because panel failed to update users (Exception: {1})", taskResult.PanelId, exception?.Message);
                    // Rolling back the failed panel before the save keeps its changes out of the
                    // repository while the changes of successful panels are persisted.
                    _repository.UnitOfWork.Rollback(taskResult.PanelId);
                }

                // Save synchronization results into domain model
                var changes = await _repository.UnitOfWork.SaveEntitiesAsync(cancellationToken);
                // On a failed save the exception is thrown before any panel is marked Insync.
                if (!changes.Success)
                {
                    throw new Exception("Synchronization panel users failed", changes.Exception);
                }

                // Insync is set only after a successful save, and only for panels whose task
                // succeeded.
                foreach (var panelId in result.Where(x => x.Success).Select(x => x.PanelId))
                {
                    await _panelStateService.SetPanelStateAsync(panelId, PanelStates.Insync);
                }

                // Fail processing, if at least one batch was failed
                if (result.Any(x => !x.Success))
                {
                    // Thrown after the save and the Insync marking, so successful panels stay
                    // committed; e.g. two failures out of five give "2 panels failed to be
                    // updated!".
                    throw new Exception($"{result.Count(x => !x.Success)} panels failed to be updated!");
                }
            }
            else
            {
                // With the API offline, every panel with pending events is rolled back and the
                // rollbacks are saved.
                foreach (var panelId in panels)
                {
                    _logger.LogWarning("Panel: {0} - Reverting all changes because RPS API is offline", panelId);
                    _repository.UnitOfWork.Rollback(panelId);
                }

                var changes = await _repository.UnitOfWork.SaveEntitiesAsync(cancellationToken);
                if (!changes.Success)
                {
                    throw new Exception("Synchronization panel users failed", changes.Exception);
                }

                // Thrown on this path even after a successful save, so the caller always sees the
                // export as failed.
                throw new Exception("RPS API is offline. All panels failed to be updated!");
            }
        }

        private async Task MarkPanelsInSyncAsync(List<Guid> panels)
        {
            // Enabled panel Ids minus those with pending events are all set Insync concurrently;
            // e.g. enabled {A, B, C} and pending {B} marks A and C.
            await Task.WhenAll((await _panelEnabledService.GetAllAsync()).Except(panels).ToList().Select(panelId => _panelStateService.SetPanelStateAsync(panelId, PanelStates.Insync)));
        }

        private async Task<TaskResult> ProcessPanelAsync(Guid panelId, IEnumerable<DomainEvent> domainEvents, CancellationToken cancellationToken)
        {
            // A panel with scheduled tasks still pending in RPS is not touched; its result carries
            // an exception, so the caller treats it as failed and rolls its changes back.
            var numPendingTasks = await _rpsAdapter.GetNumPendingScheduledTasksAsync(panelId, cancellationToken);
            var result = new TaskResult { PanelId = panelId };

            if (numPendingTasks > 0)
            {
                result.Exception = new Exception("Synchronization postponed, pending tasks remaining!");
                _logger.LogWarning("Panel: {0} - Synchronization postponed because pending tasks remaining in RPS-API", panelId);
                return result;
            }

            try
            {
                // Narrows the shared event list to this panel; Where is deferred, so the filter
                // runs when the events are enumerated further down.
                domainEvents = domainEvents.Where(x => x.PanelId == panelId);
                await ProcessDomainEventsAsync(panelId, domainEvents, cancellationToken);
            }
            catch (Exception exc)
            {
                // Exceptions are captured into the result rather than thrown, so one failing panel
                // does not stop the other parallel tasks.
                result.Exception = exc;
            }

            return result;
        }

        /// <summary>
        /// Sends the targeted user changes first, then deletes all users if the panel received a
        /// not-referenced event.
        /// </summary>
        private async Task ProcessDomainEventsAsync(Guid panelId, IEnumerable<DomainEvent> domainEvents, CancellationToken cancellationToken)
        {
            // Sync users added, updated and deleted (intelligent sync)
            await SyncPanelUsersAsync(panelId, domainEvents, cancellationToken);

            // Delete all users, if panel has no references (until sync object is marked by panel)
            await DeleteAllUsersAsync(panelId, domainEvents, cancellationToken);
        }

        private async Task SyncPanelUsersAsync(Guid panelId, IEnumerable<DomainEvent> domainEvents, CancellationToken cancellationToken)
        {
            // Determine all changed panel users
            var changed = new List<IntrusionUser>();
            var deleted = new List<IntrusionUser>();
            // Only this panel's user-change events with a positive user Id are considered; added
            // and updated users go into one list, deleted users into another.
            foreach (var domainEvent in domainEvents.OfType<PanelUserChangedDomainEvent>().Where(x => x.PanelId == panelId && x.PanelUser.Id > 0).ToList())
            {
                cancellationToken.ThrowIfCancellationRequested();

                switch (domainEvent)
                {
                    case PanelUserAddedDomainEvent _:

                        // User was added into panel
                        changed.Add(domainEvent.PanelUser);

                        break;
                    case PanelUserUpdatedDomainEvent _:

                        // User was updated in panel
                        changed.Add(domainEvent.PanelUser);

                        break;
                    case PanelUserDeletedDomainEvent _:

                        // User was deleted from panel
                        deleted.Add(domainEvent.PanelUser);

                        break;
                }
            }

            // Delete or update all changed users (bulk operations)
            if (deleted.Count > 0)
            {
                // Deletions are sent as one bulk call, before any additions or updates, and the
                // panel is marked Outdated first.
                await _panelStateService.SetPanelStateAsync(panelId, PanelStates.Outdated);
                await _rpsAdapter.DeleteUsersAsync(panelId, deleted, false, cancellationToken);
            }

            if (changed.Count > 0)
            {
                // Added and updated users are sent together in one UpdateUsersAsync call.
                await _panelStateService.SetPanelStateAsync(panelId, PanelStates.Outdated);
                try
                {
                    await _rpsAdapter.UpdateUsersAsync(panelId, changed, cancellationToken);
                }
                catch (RpsApiTaskException exc)
                {
                    // Task statuses PANEL_BUSY, PANEL_OFF_LINE, UNKNOWN_ERROR and PANEL_DATA_LOCK
                    // are thrown again unchanged, so the panel fails and is rolled back; any other
                    // status leads to a delete-and-re-add retry.
                    _logger.LogWarning("Panel: {0} - Failed to update users.", panelId);

                    // No success ...
                    if (exc.TaskStatus == "PANEL_BUSY" || exc.TaskStatus == "PANEL_OFF_LINE" || exc.TaskStatus == "UNKNOWN_ERROR" || exc.TaskStatus == "PANEL_DATA_LOCK")
                    {
                        // Escalate exception => Reschedule sync
                        throw;
                    }

                    _logger.LogWarning("Panel: {0} - Failed to update users. Deleting changed users and re-adding them.", panelId);

                    // Some error with the users .. like security after rps restart ... or phones .. lets force a userrefresh
                    try
                    {
                        // The retry deletes the changed users, passing true where the first
                        // deletion passes false, and then sends them again.
                        await _rpsAdapter.DeleteUsersAsync(panelId, changed, true, cancellationToken);
                        await _rpsAdapter.UpdateUsersAsync(panelId, changed, cancellationToken);
                    }
                    catch (Exception)
                    {
                        // If the retry also fails, every user in the panel is deleted and the
                        // original RpsApiTaskException is thrown instead of the retry's exception.
                        _logger.LogWarning("Panel: {0} - Failed to update users again. Deleting all users ...", panelId);

                        // No success ... => Delete all users in panel to prevent leaking security issues.
                        await _rpsAdapter.DeleteAllUsersAsync(panelId, cancellationToken);

                        throw exc;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when a PanelNotReferencedDomainEvent exists for this panel, and then sends a
        /// delete-all only if the stored panel still lists users.
        /// </summary>
        private async Task DeleteAllUsersAsync(Guid panelId, IEnumerable<DomainEvent> domainEvents, CancellationToken cancellationToken)
        {
            // No more references, panel can be deleted
            if (domainEvents.OfType<PanelNotReferencedDomainEvent>().Any(x => x.PanelId == panelId))
            {
                // Delete all users, if panel has no references (until sync object is marked by panel)
                var panel = await _repository.GetAsync(panelId);
                if (panel.Users.Count > 0)
                {
                    await _panelStateService.SetPanelStateAsync(panelId, PanelStates.Outdated);
                    await _rpsAdapter.DeleteAllUsersAsync(panelId, cancellationToken);
                }
            }
        }

        private class TaskResult
        {
            /// <summary>
            /// A result counts as successful exactly when no exception was recorded; a postponed
            /// panel records one and so counts as failed.
            /// </summary>
            public bool Success => Exception == null;

            public Exception Exception { get; set; }

            public Guid PanelId { get; set; }
        }
    }
}
