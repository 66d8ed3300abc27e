using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Domain.Events;

namespace Ixdalin.Intrusion.Domain.Common
{
    /// <summary>
    ///     Saves or rolls back the changes of the repository's panels.
    /// </summary>
    public interface IUnitOfWork
    {
        /// <summary>
        ///     Collects the domain events that the panels recorded since the last save.
        /// </summary>
        IEnumerable<DomainEvent> CollectDomainEvents();

        /// <summary>
        ///     Puts the panel's users back as they were at the last save and drops its domain events.
        /// </summary>
        /// <param name="panelId">The panel id.</param>
        void Rollback(Guid panelId);

        /// <summary>
        ///     Keeps all changes and clears the domain events.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task<SaveEntitiesResult> SaveEntitiesAsync(CancellationToken cancellationToken);
    }
}
