using System;

namespace Ixdalin.Intrusion.Rps.Integration.Configuration
{
    /// <summary>
    ///     RpsApiSyncher options
    /// </summary>
    public class RpsApiOptions
    {
        /// <summary>
        ///     The delay between synch calls to the panels (seconds). Default is 30 seconds.<br/>
        /// </summary>
        public int PanelSyncDelay { get; set; } = 30;

        /// <summary>
        ///     Checks the validity of parameters. 
        /// </summary>
        /// <exception cref="Exception">On an invalid parameter.</exception>
        public void ValidateOptions()
        {
            // Every value here is in seconds and every bound is inclusive, so a delay of 1 is
            // accepted and only zero or a negative value fails.
            if (PanelSyncDelay < 1)
            {
                throw new Exception($"The sync delay should be greater than 1s");
            }

            if (TaskCheckDelay < 1)
            {
                throw new Exception($"The task check delay should be greater than 1s");
            }

            if (TaskMaxWaitTime < 60)
            {
                throw new Exception($"The max. execution time of a task should be at least 60s");
            }

            // The default of 2000 sits exactly on the upper bound.
            if (BulkSize < 1 || BulkSize > 2000)
            {
                throw new Exception("Bulk size out of range. Valid range is 1-2000.");
            }

            // The checks throw on the first failure, so a single call reports at most one bad
            // value.
            if (MaxSyncPanels < 1 || MaxSyncPanels > 20)
            {
                throw new Exception("Max. number of panels to synchronize is out of range. Valid range is 1-20.");
            }
        }

        /// <summary>
        ///     The delay between task checks (seconds). Default is 5 seconds.<br/>
        /// </summary>
        public int TaskCheckDelay { get; set; } = 5;

        /// <summary>
        ///     The max time an task takes to complete. Default is 300 seconds.<br/>
        /// </summary>
        public int TaskMaxWaitTime { get; set; } = 300;

        /// <summary>
        ///     The number of users per bulk request. Default is 2000.
        /// </summary>
        public int BulkSize { get; set; } = 2000;

        /// <summary>
        ///     The maximum number of panels to synchronize simultaneously. Default is 10.
        /// </summary>
        public int MaxSyncPanels { get; set; } = 10;
    }
}
