// Part of the stand-in for the RPS REST API (see RpsApiStandIn.cs): its state in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixdalin.Intrusion.Rps.Client.Models;

namespace Ixdalin.Intrusion.Rps.StandIn
{
    /// <summary>
    ///     The panels, scheduled tasks and sign-ins of the stand-in. One request at a time uses it, behind <see cref="Gate"/>.
    /// </summary>
    public class RpsApiState
    {
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private int _taskCount;

        /// <summary>
        ///     Creates the state.
        /// </summary>
        /// <param name="panels">The panels of the data file.</param>
        public RpsApiState(List<RpsApiPanel> panels)
        {
            Panels = panels ?? throw new ArgumentNullException(nameof(panels));
        }

        /// <summary>
        ///     The panels.
        /// </summary>
        public List<RpsApiPanel> Panels { get; }

        /// <summary>
        ///     The scheduled tasks, oldest first.
        /// </summary>
        public List<RpsApiTask> Tasks { get; } = new List<RpsApiTask>();

        /// <summary>
        ///     Lets one request at a time use the state.
        /// </summary>
        public SemaphoreSlim Gate { get; } = new SemaphoreSlim(1);

        /// <summary>
        ///     Hands out a new token.
        /// </summary>
        public string SignIn()
        {
            var token = Guid.NewGuid().ToString("N");
            lock (_tokens)
            {
                _tokens.Add(token);
            }

            return token;
        }

        /// <summary>
        ///     True if the Authorization header carries a token handed out.
        /// </summary>
        public bool IsSignedIn(string authorization)
        {
            lock (_tokens)
            {
                return authorization.StartsWith("Bearer ") && _tokens.Contains(authorization.Substring(7));
            }
        }

        /// <summary>
        ///     Schedules a write; it runs after the panel's <see cref="RpsApiPanel.TaskSeconds"/>.
        /// </summary>
        /// <param name="panel">The panel.</param>
        /// <param name="needsPanel">False if the write changes the RPS database only, so that it runs while the panel is offline.</param>
        /// <param name="run">Changes the state; answers null on success, else the status code of the failure.</param>
        public TaskModel Schedule(RpsApiPanel panel, bool needsPanel, Func<string> run)
        {
            var task = new RpsApiTask
            {
                TaskID = $"{DateTime.UtcNow.Ticks}-{panel.Guid}-{++_taskCount}",
                PanelId = panel.Guid,
                Action = "PENDING",
                Status = new TaskStatusModel { StatusCode = "PENDING" },
                Due = DateTime.UtcNow.AddSeconds(panel.TaskSeconds),
                Run = () => needsPanel && panel.Offline ? "PANEL_OFF_LINE" : run()
            };
            Tasks.Add(task);
            return new TaskModel { TaskID = task.TaskID };
        }

        /// <summary>
        ///     Runs the pending tasks whose time has come, oldest first.
        /// </summary>
        public void RunDueTasks()
        {
            foreach (var task in Tasks.Where(x => x.Action == "PENDING" && x.Due <= DateTime.UtcNow))
            {
                var failure = task.Run();
                task.Action = failure == null ? "SUCCEED" : "FAILED";
                task.Status.StatusCode = failure ?? "SUCCESS";
            }
        }
    }

    /// <summary>
    ///     A panel of the stand-in, as the data file gives it.
    /// </summary>
    public class RpsApiPanel : PanelDTO
    {
        /// <summary>
        ///     The card type.
        /// </summary>
        public string CardType { get; set; }

        /// <summary>
        ///     True if the panel does not answer: its tasks fail with PANEL_OFF_LINE.
        /// </summary>
        public bool Offline { get; set; }

        /// <summary>
        ///     How many seconds the panel's tasks stay PENDING.
        /// </summary>
        public int TaskSeconds { get; set; }

        /// <summary>
        ///     The areas.
        /// </summary>
        public List<AreaModel> Areas { get; set; } = new List<AreaModel>();

        /// <summary>
        ///     The point profiles.
        /// </summary>
        public List<PointProfileModel> PointProfiles { get; set; } = new List<PointProfileModel>();

        /// <summary>
        ///     The points.
        /// </summary>
        public List<PointModel> Points { get; set; } = new List<PointModel>();

        /// <summary>
        ///     The authority levels.
        /// </summary>
        public List<AuthorityLevelModel> AuthorityLevels { get; set; } = new List<AuthorityLevelModel>();

        /// <summary>
        ///     The user groups.
        /// </summary>
        public List<UserGroupModel> UserGroups { get; set; } = new List<UserGroupModel>();

        /// <summary>
        ///     The languages.
        /// </summary>
        public LanguageSettingModel Languages { get; set; } = new LanguageSettingModel();

        /// <summary>
        ///     The users, the installer at index 0.
        /// </summary>
        public List<PanelUserModel> Users { get; set; } = new List<PanelUserModel>();
    }

    /// <summary>
    ///     A scheduled task of the stand-in.
    /// </summary>
    public class RpsApiTask : ScheduledTaskModel
    {
        /// <summary>
        ///     The task id.
        /// </summary>
        public string TaskID { get; set; }

        /// <summary>
        ///     The panel id.
        /// </summary>
        public string PanelId { get; set; }

        /// <summary>
        ///     When the task runs.
        /// </summary>
        public DateTime Due { get; set; }

        /// <summary>
        ///     Changes the state; answers null on success, else the status code of the failure.
        /// </summary>
        public Func<string> Run { get; set; }
    }
}
