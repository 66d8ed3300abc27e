using System;

namespace Ixdalin.Intrusion.Domain.Events.IntrusionPanel
{
    /// <summary>
    ///     A panel is no longer referenced, so its users are to be deleted.
    /// </summary>
    public class PanelNotReferencedDomainEvent : DomainEvent
    {
        /// <inheritdoc />
        public PanelNotReferencedDomainEvent(Guid panelId) : base(panelId)
        {
        }
    }
}
