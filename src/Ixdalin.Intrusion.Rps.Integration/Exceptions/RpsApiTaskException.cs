using System;

namespace Ixdalin.Intrusion.Rps.Integration.Exceptions
{
    /// <summary>
    ///     An Rps task failed to execute 
    /// </summary>
    public class RpsApiTaskException: Exception
    {
        /// <summary>
        ///     Default constructor.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="state">The state.</param>
        public RpsApiTaskException(string message, string state) : base(message)
        {
            // This exception always carries a non-empty status. Passing none throws
            // ArgumentNullException from this constructor, and no task exception is created.
            if (string.IsNullOrEmpty(state))
            {
                throw new ArgumentNullException(nameof(state));
            }

            TaskStatus = state;
        }

        /// <summary>
        ///     The status code reported for the failed task.
        /// </summary>
        public string TaskStatus { get; }
    }
}
