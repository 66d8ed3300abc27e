namespace Ixdalin.Intrusion.Rps.Client.Models
{
    /// <summary>
    ///     The answer to a write: the scheduled task that carries it out.
    /// </summary>
    public class TaskModel
    {
        /// <summary>
        ///     The id of the scheduled task.
        /// </summary>
        public string TaskID { get; set; }
    }

    /// <summary>
    ///     The state of a scheduled task.
    /// </summary>
    public class ScheduledTaskModel
    {
        /// <summary>
        ///     PENDING, SUCCEED, FAILED or CANCELLED.
        /// </summary>
        public string Action { get; set; }

        /// <summary>
        ///     The status of the task.
        /// </summary>
        public TaskStatusModel Status { get; set; }
    }

    /// <summary>
    ///     The status of a scheduled task.
    /// </summary>
    public class TaskStatusModel
    {
        /// <summary>
        ///     The status code, e.g. PANEL_OFF_LINE for a failed task.
        /// </summary>
        public string StatusCode { get; set; }
    }
}
