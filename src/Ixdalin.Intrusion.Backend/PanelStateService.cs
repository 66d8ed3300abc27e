using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Domain.Common;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Backend
{
    /// <summary>
    ///     An <see cref="IPanelStateService"/> that keeps each panel's state in memory and logs each change.
    /// </summary>
    public class PanelStateService : IPanelStateService
    {
        private readonly ILogger<PanelStateService> _logger;
        private readonly ConcurrentDictionary<Guid, PanelStates> _states = new ConcurrentDictionary<Guid, PanelStates>();

        /// <summary>
        ///     Creates the service.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public PanelStateService(ILogger<PanelStateService> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <inheritdoc />
        public Task SetPanelStateAsync(Guid panelId, PanelStates state)
        {
            var previous = GetState(panelId);
            _states[panelId] = state;
            if (previous != state)
            {
                _logger.LogInformation("Panel: {0} - State changed: {1} -> {2}", panelId, previous?.ToString() ?? "none", state);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        ///     Gets the state of a panel.
        /// </summary>
        /// <param name="panelId">The panel id.</param>
        /// <returns>The state, or null if none was set.</returns>
        public PanelStates? GetState(Guid panelId)
        {
            return _states.TryGetValue(panelId, out var state) ? state : null;
        }
    }
}
