using System;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Domain.Common
{
    /// <summary>
    ///     Keeps the synchronization state of the panels.
    /// </summary>
    public interface IPanelStateService
    {
        /// <summary>
        ///     Sets the state of a panel.
        /// </summary>
        /// <param name="panelId">The panel id.</param>
        /// <param name="state">The new state.</param>
        Task SetPanelStateAsync(Guid panelId, PanelStates state);
    }
}
