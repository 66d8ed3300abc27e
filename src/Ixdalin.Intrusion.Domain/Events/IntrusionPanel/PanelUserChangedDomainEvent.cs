using System;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;

namespace Ixdalin.Intrusion.Domain.Events.IntrusionPanel
{
    /// <summary>
    ///     A user of a panel was changed.
    /// </summary>
    public abstract class PanelUserChangedDomainEvent : DomainEvent
    {
        /// <summary>
        ///     Creates a user change.
        /// </summary>
        /// <param name="panelId">The panel id.</param>
        /// <param name="panelUser">The changed user.</param>
        protected PanelUserChangedDomainEvent(Guid panelId, IntrusionUser panelUser) : base(panelId)
        {
            PanelUser = panelUser ?? throw new ArgumentNullException(nameof(panelUser));
        }

        /// <summary>
        ///     The changed user.
        /// </summary>
        public IntrusionUser PanelUser { get; }
    }
}
