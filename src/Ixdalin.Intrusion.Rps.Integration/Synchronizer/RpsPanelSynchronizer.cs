/*
 * Imports the panel list from the RPS API into the intrusion repository. Every panel that RPS
 * reports is added or updated together with its users, and every stored panel that RPS no longer
 * reports is deleted. All of this is staged in the repository's unit of work and committed by a
 * single SaveEntitiesAsync call at the end. New or changed panels are marked Outdated and removed
 * ones Deleted through the panel state service. The insert/update pass runs before the delete
 * pass, and both use the same received list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Rps.Integration.Services;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Rps.Integration.Synchronizer
{
    /// <inheritdoc />
    internal class RpsPanelSynchronizer : IRpsPanelSynchronizer
    {
        private readonly ILogger<RpsPanelSynchronizer> _logger;
        private readonly IIntrusionRepository _repository;
        private readonly IRpsApiAdapter _rpsAdapter;
        private readonly IPanelStateService _panelStateService;

        /// <summary>
        /// Constructor of the <see cref="RpsPanelSynchronizer" /> class.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="repository">Intrusion repository.</param>
        /// <param name="rpsAdapter">Intrusion adapter.</param>
        /// <param name="panelStateService">Panel state service.</param>
        public RpsPanelSynchronizer(
            ILogger<RpsPanelSynchronizer> logger,
            IIntrusionRepository repository,
            IRpsApiAdapter rpsAdapter,
            IPanelStateService panelStateService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _rpsAdapter = rpsAdapter ?? throw new ArgumentNullException(nameof(rpsAdapter));
            _panelStateService = panelStateService ?? throw new ArgumentNullException(nameof(panelStateService));
        }

        /// <inheritdoc />
        public async Task SynchronizeAsync(CancellationToken cancellationToken)
        {
            // Checked before any repository work, so an offline API aborts the import with nothing
            // staged.
            if (!_rpsAdapter.IsApiAvailable)
            {
                throw new Exception("RPS API is offline!");
            }

            // Import panels from RPS into domain model
            var panels = (await _rpsAdapter.GetAllPanelsAsync(false, cancellationToken)).ToList();

            //*** diagnostic check Panels
            foreach (var panel in panels)
            {
                // Logs each panel received from RPS before any comparison with stored panels is
                // made.
                _logger.LogInformation("Received Panel: {0} - Panel name={1}", panel.Id, panel.Name);
            }
            //*** diagnostic check Panels

            // Update intrusion system with new panel information
            await InsertUpdatePanelsAsync(panels, false, cancellationToken);
            // Uses the same received list as the insert/update pass, so a stored panel is deleted
            // only when its Id is absent from what RPS returned; an empty list from RPS therefore
            // deletes every stored panel.
            await DeleteUnknownPanelsAsync(panels, cancellationToken);

            // Nothing added, updated or deleted above is persisted until this call; a failed save
            // is thrown again with the unit-of-work exception as its inner exception.
            var changes = await _repository.UnitOfWork.SaveEntitiesAsync(cancellationToken);
            if (!changes.Success)
            {
                throw new Exception("Synchronization panels failed", changes.Exception);
            }
        }


        /// <summary>
        /// For each received panel, looks up the Id in the repository: unknown panels get their
        /// users from RPS and are added; known panels have their user list rebuilt, either copied
        /// from the stored panel when quickSync is set or fetched again from RPS, and are then
        /// passed to UpdateAsync.
        /// </summary>
        private async Task InsertUpdatePanelsAsync(IEnumerable<IntrusionPanel> panels, bool quickSync, CancellationToken cancellationToken)
        {
            foreach (var panel in panels)
            {
                var knownPanel = await _repository.GetAsync(panel.Id);
                if (knownPanel == null)
                {
                    // A new panel is stored with its full user list fetched from RPS and is always
                    // marked Outdated.
                    panel.Users.AddRange(await _rpsAdapter.GetPanelUsersAsync(panel, cancellationToken));
                    await _repository.AddAsync(panel);

                    _logger.LogInformation("Panel: {0} - New Panel added: name={1}", panel.Id, panel.Name);
                    await _panelStateService.SetPanelStateAsync(panel.Id, PanelStates.Outdated);
                }
                else
                {
                    // Clearing first means the list ends up holding users from one source only,
                    // either the stored ones or the freshly fetched ones.
                    panel.Users.Clear();
                    if (quickSync)
                    {
                        panel.Users.AddRange(knownPanel.Users);
                    }
                    else
                    {
                        panel.Users.AddRange(await _rpsAdapter.GetPanelUsersAsync(panel, cancellationToken));
                    }

                    // The panel is logged and marked Outdated only when UpdateAsync returns true;
                    // otherwise its state is left as it was.
                    if (await _repository.UpdateAsync(panel))
                    {
                        _logger.LogInformation("Panel: {0} - Panel updated: name={1}", knownPanel.Id, knownPanel.Name);
                        await _panelStateService.SetPanelStateAsync(knownPanel.Id, PanelStates.Outdated);
                    }
                }
            }
        }

        private async Task DeleteUnknownPanelsAsync(IEnumerable<IntrusionPanel> panels, CancellationToken cancellationToken)
        {
            // Loads every stored panel and keeps those whose Id matches no received panel; ToList
            // fixes the set before the loop starts staging deletions.
            var deletedPanels = _repository.GetAll().Where(x => !panels.Any(y => y.Id == x.Id)).ToList();
            foreach (var deletedPanel in deletedPanels)
            {
                // Cancellation is checked between panels, so a cancelled run can stop with some
                // deletions staged but not saved.
                cancellationToken.ThrowIfCancellationRequested();

                // The state becomes Deleted before the repository delete is staged; the delete
                // itself is persisted only by the save in SynchronizeAsync.
                await _panelStateService.SetPanelStateAsync(deletedPanel.Id, PanelStates.Deleted);
                await _repository.DeleteAsync(deletedPanel.Id);
                _logger.LogInformation("Panel: {0} - Panel deleted: name={1}", deletedPanel.Id, deletedPanel.Name);
            }
        }
    }
}
