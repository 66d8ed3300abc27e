using System;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;

namespace Ixdalin.Intrusion.Domain.Events.IntrusionPanel
{
    /// <summary>
    ///     A user of a panel was updated.
    /// </summary>
    public class PanelUserUpdatedDomainEvent : PanelUserChangedDomainEvent
    {
        /// <inheritdoc />
        public PanelUserUpdatedDomainEvent(Guid panelId, IntrusionUser panelUser) : base(panelId, panelUser)
        {
        }
    }
}
