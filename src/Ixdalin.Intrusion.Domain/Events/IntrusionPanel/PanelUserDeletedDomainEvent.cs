using System;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;

namespace Ixdalin.Intrusion.Domain.Events.IntrusionPanel
{
    /// <summary>
    ///     A user was deleted from a panel.
    /// </summary>
    public class PanelUserDeletedDomainEvent : PanelUserChangedDomainEvent
    {
        /// <inheritdoc />
        public PanelUserDeletedDomainEvent(Guid panelId, IntrusionUser panelUser) : base(panelId, panelUser)
        {
        }
    }
}
