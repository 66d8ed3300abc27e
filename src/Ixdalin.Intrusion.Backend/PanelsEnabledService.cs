using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Domain.Common;

namespace Ixdalin.Intrusion.Backend
{
    /// <summary>
    ///     An <see cref="IPanelsEnabledService"/> that answers the EnabledPanels setting.
    /// </summary>
    public class PanelsEnabledService : IPanelsEnabledService
    {
        private readonly IEnumerable<Guid> _enabledPanels;

        /// <summary>
        ///     Creates the service.
        /// </summary>
        /// <param name="enabledPanels">The ids of the enabled panels.</param>
        public PanelsEnabledService(IEnumerable<Guid> enabledPanels)
        {
            _enabledPanels = enabledPanels ?? throw new ArgumentNullException(nameof(enabledPanels));
        }

        /// <inheritdoc />
        public Task<IEnumerable<Guid>> GetAllAsync()
        {
            return Task.FromResult(_enabledPanels);
        }
    }
}
