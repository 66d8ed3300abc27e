using System;

namespace Ixdalin.Intrusion.Domain.Events
{
    /// <summary>
    ///     A change of a panel, recorded until it is saved or rolled back.
    /// </summary>
    public abstract class DomainEvent
    {
        /// <summary>
        ///     Creates a domain event.
        /// </summary>
        /// <param name="panelId">The id of the changed panel.</param>
        protected DomainEvent(Guid panelId)
        {
            PanelId = panelId;
        }

        /// <summary>
        ///     The id of the changed panel.
        /// </summary>
        public Guid PanelId { get; }
    }
}
