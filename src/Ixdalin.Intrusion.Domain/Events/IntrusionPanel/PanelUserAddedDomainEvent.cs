using System;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;

namespace Ixdalin.Intrusion.Domain.Events.IntrusionPanel
{
    /// <summary>
    ///     A user was added to a panel.
    /// </summary>
    public class PanelUserAddedDomainEvent : PanelUserChangedDomainEvent
    {
        /// <inheritdoc />
        public PanelUserAddedDomainEvent(Guid panelId, IntrusionUser panelUser) : base(panelId, panelUser)
        {
        }
    }
}
