using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;

namespace Ixdalin.Intrusion.Domain.Common
{
    /// <summary>
    ///     Gives the panels the repository starts with.
    /// </summary>
    public interface IIntrusionRepositorySeeder
    {
        /// <summary>
        ///     Gets the initial panels.
        /// </summary>
        Task<IEnumerable<IntrusionPanel>> GetInitialDataAsync();
    }
}
