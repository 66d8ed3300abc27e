using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Domain.Common
{
    /// <summary>
    ///     Tells which panels are enabled for the export of users.
    /// </summary>
    public interface IPanelsEnabledService
    {
        /// <summary>
        ///     Gets the ids of the enabled panels.
        /// </summary>
        Task<IEnumerable<Guid>> GetAllAsync();
    }
}
