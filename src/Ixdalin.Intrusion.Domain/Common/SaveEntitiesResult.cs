using System;

namespace Ixdalin.Intrusion.Domain.Common
{
    /// <summary>
    ///     The result of <see cref="IUnitOfWork.SaveEntitiesAsync"/>.
    /// </summary>
    public class SaveEntitiesResult
    {
        /// <summary>
        ///     True if the changes were saved.
        /// </summary>
        public bool Success => Exception == null;

        /// <summary>
        ///     The reason the save failed, or null.
        /// </summary>
        public Exception Exception { get; set; }
    }
}
