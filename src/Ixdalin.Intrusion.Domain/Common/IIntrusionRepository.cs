using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;

namespace Ixdalin.Intrusion.Domain.Common
{
    /// <summary>
    ///     The repository of the intrusion panels.
    /// </summary>
    public interface IIntrusionRepository
    {
        /// <summary>
        ///     The unit of work that saves or rolls back the panels' changes.
        /// </summary>
        IUnitOfWork UnitOfWork { get; }

        /// <summary>
        ///     Gets a panel.
        /// </summary>
        /// <param name="panelId">The panel id.</param>
        /// <returns>The panel, or null if unknown.</returns>
        Task<IntrusionPanel> GetAsync(Guid panelId);

        /// <summary>
        ///     Gets all panels.
        /// </summary>
        IEnumerable<IntrusionPanel> GetAll();

        /// <summary>
        ///     Adds a panel.
        /// </summary>
        /// <param name="panel">The panel.</param>
        Task AddAsync(IntrusionPanel panel);

        /// <summary>
        ///     Replaces the stored panel with the same id.
        /// </summary>
        /// <param name="panel">The panel.</param>
        /// <returns>True if anything differed from the stored panel.</returns>
        Task<bool> UpdateAsync(IntrusionPanel panel);

        /// <summary>
        ///     Deletes a panel.
        /// </summary>
        /// <param name="panelId">The panel id.</param>
        Task DeleteAsync(Guid panelId);
    }
}
