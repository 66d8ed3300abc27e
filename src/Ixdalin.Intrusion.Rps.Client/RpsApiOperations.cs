using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Rps.Client.Models;

namespace Ixdalin.Intrusion.Rps.Client
{
    /// <summary>
    ///     A group of RPS API operations.
    /// </summary>
    public abstract class RpsApiOperations
    {
        private readonly RpsApiClient _client;

        /// <summary>
        ///     Creates the operation group.
        /// </summary>
        /// <param name="client">The client that sends the requests.</param>
        protected RpsApiOperations(RpsApiClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// <summary>
        ///     Reads from a route; the query values that are null are left out.
        /// </summary>
        protected Task<RpsApiResponse<T>> GetAsync<T>(string path, CancellationToken cancellationToken, params (string Name, object Value)[] query)
        {
            return SendAsync<T>(HttpMethod.Get, path, null, cancellationToken, query);
        }

        /// <summary>
        ///     Sends a request to a route; the query values that are null are left out.
        /// </summary>
        protected Task<RpsApiResponse<T>> SendAsync<T>(HttpMethod method, string path, object body, CancellationToken cancellationToken, params (string Name, object Value)[] query)
        {
            var values = query.Where(x => x.Value != null).Select(x => $"{x.Name}={Uri.EscapeDataString(x.Value.ToString())}").ToList();
            return _client.SendAsync<T>(method, values.Count == 0 ? path : $"{path}?{string.Join("&", values)}", body, cancellationToken);
        }

        /// <summary>
        ///     The route of a panel.
        /// </summary>
        protected static string PanelPath(string panelId, string part)
        {
            return $"rpsapi/api/panels/{Uri.EscapeDataString(panelId ?? throw new ArgumentNullException(nameof(panelId)))}/{part}";
        }
    }

    /// <summary>
    ///     The subscriptions.
    /// </summary>
    public class SubscriptionsOperations : RpsApiOperations
    {
        internal SubscriptionsOperations(RpsApiClient client) : base(client)
        {
        }

        /// <summary>
        ///     Gets all subscriptions; answers as long as RPS is reachable.
        /// </summary>
        public Task<RpsApiResponse<IList<object>>> GetAllSubscribesAsync(CancellationToken cancellationToken = default)
        {
            return GetAsync<IList<object>>("rpsapi/api/subscriptions", cancellationToken);
        }
    }

    /// <summary>
    ///     The scheduled tasks.
    /// </summary>
    public class ScheduledTasksOperations : RpsApiOperations
    {
        internal ScheduledTasksOperations(RpsApiClient client) : base(client)
        {
        }

        /// <summary>
        ///     Gets the tasks, filtered by action and panel; 400 when none is found.
        /// </summary>
        public Task<RpsApiResponse<IList<ScheduledTaskModel>>> GetAllTaskStatusAsync(int? tasksPerPage = null, string action = null, string panelId = null,
            CancellationToken cancellationToken = default)
        {
            return GetAsync<IList<ScheduledTaskModel>>("rpsapi/api/scheduledtasks", cancellationToken,
                ("tasksPerPage", tasksPerPage), ("action", action), ("panelId", panelId));
        }

        /// <summary>
        ///     Gets the status of a task.
        /// </summary>
        public Task<RpsApiResponse<ScheduledTaskModel>> GetTaskStatusAsync(string taskId, CancellationToken cancellationToken = default)
        {
            return GetAsync<ScheduledTaskModel>($"rpsapi/api/scheduledtasks/{Uri.EscapeDataString(taskId)}", cancellationToken);
        }
    }

    /// <summary>
    ///     The panels.
    /// </summary>
    public class PanelsOperations : RpsApiOperations
    {
        internal PanelsOperations(RpsApiClient client) : base(client)
        {
        }

        /// <summary>
        ///     Gets all panels.
        /// </summary>
        public Task<RpsApiResponse<IList<PanelDTO>>> GetAllPanelsAsync(CancellationToken cancellationToken = default)
        {
            return GetAsync<IList<PanelDTO>>("rpsapi/api/panels", cancellationToken);
        }

        /// <summary>
        ///     Gets the card type of a panel.
        /// </summary>
        public Task<RpsApiResponse<CardTypeModel>> GetCardTypeAsync(string panelId, CancellationToken cancellationToken = default)
        {
            return GetAsync<CardTypeModel>(PanelPath(panelId, "cardtype"), cancellationToken);
        }
    }

    /// <summary>
    ///     The users of a panel. Each write answers the id of the task that carries it out.
    /// </summary>
    public class UsersOperations : RpsApiOperations
    {
        internal UsersOperations(RpsApiClient client) : base(client)
        {
        }

        /// <summary>
        ///     Gets the users of a panel.
        /// </summary>
        public Task<RpsApiResponse<IList<PanelUserModel>>> GetAllUsersAsync(string panelId, int? startIndex = null, int? count = null, bool? withPasscode = null,
            CancellationToken cancellationToken = default)
        {
            return GetAsync<IList<PanelUserModel>>(PanelPath(panelId, "users"), cancellationToken,
                ("startIndex", startIndex), ("count", count), ("withPasscode", withPasscode));
        }

        /// <summary>
        ///     Gets a user of a panel.
        /// </summary>
        public Task<RpsApiResponse<RPSApiUser>> GetUserAsync(string panelId, int index, CancellationToken cancellationToken = default)
        {
            return GetAsync<RPSApiUser>(PanelPath(panelId, $"users/{index}"), cancellationToken);
        }

        /// <summary>
        ///     Updates or adds users of a panel.
        /// </summary>
        public Task<RpsApiResponse<TaskModel>> UpdateUserV2Async(string panelId, UpdateUserModel body, CancellationToken cancellationToken = default)
        {
            return SendAsync<TaskModel>(HttpMethod.Put, PanelPath(panelId, "users"), body, cancellationToken);
        }

        /// <summary>
        ///     Deletes users of a panel; with mode "UpdateDBOnly" in the RPS database only.
        /// </summary>
        public Task<RpsApiResponse<TaskModel>> DeleteUserAsync(string panelId, DeleteUserModel body, string mode = null, CancellationToken cancellationToken = default)
        {
            return SendAsync<TaskModel>(HttpMethod.Post, PanelPath(panelId, "users/delete"), body, cancellationToken, ("mode", mode));
        }

        /// <summary>
        ///     Resets the users of a panel.
        /// </summary>
        public Task<RpsApiResponse<TaskModel>> SetUsersToDefaultAsync(string panelId, DefaultUserModel body, CancellationToken cancellationToken = default)
        {
            return SendAsync<TaskModel>(HttpMethod.Post, PanelPath(panelId, "users/default"), body, cancellationToken);
        }
    }

    /// <summary>
    ///     The areas of a panel.
    /// </summary>
    public class AreasOperations : RpsApiOperations
    {
        internal AreasOperations(RpsApiClient client) : base(client)
        {
        }

        /// <summary>
        ///     Gets the areas of a panel.
        /// </summary>
        public Task<RpsApiResponse<IList<AreaModel>>> GetAllAreasV2Async(string panelId, int? startIndex = null, int? count = null, CancellationToken cancellationToken = default)
        {
            return GetAsync<IList<AreaModel>>(PanelPath(panelId, "areas"), cancellationToken, ("startIndex", startIndex), ("count", count));
        }
    }

    /// <summary>
    ///     The point profiles of a panel.
    /// </summary>
    public class PointProfilesOperations : RpsApiOperations
    {
        internal PointProfilesOperations(RpsApiClient client) : base(client)
        {
        }

        /// <summary>
        ///     Gets the point profiles of a panel.
        /// </summary>
        public Task<RpsApiResponse<IList<PointProfileModel>>> GetPointProfile1Async(string panelId, int? startIndex = null, int? count = null, CancellationToken cancellationToken = default)
        {
            return GetAsync<IList<PointProfileModel>>(PanelPath(panelId, "pointprofiles"), cancellationToken, ("startIndex", startIndex), ("count", count));
        }
    }

    /// <summary>
    ///     The points of a panel.
    /// </summary>
    public class PointsOperations : RpsApiOperations
    {
        internal PointsOperations(RpsApiClient client) : base(client)
        {
        }

        /// <summary>
        ///     Gets the points of a panel.
        /// </summary>
        public Task<RpsApiResponse<IList<PointModel>>> GetPointsAsync(string panelId, int? startIndex = null, int? count = null, CancellationToken cancellationToken = default)
        {
            return GetAsync<IList<PointModel>>(PanelPath(panelId, "points"), cancellationToken, ("startIndex", startIndex), ("count", count));
        }
    }

    /// <summary>
    ///     The authority levels of a panel.
    /// </summary>
    public class AuthorityLevelOperations : RpsApiOperations
    {
        internal AuthorityLevelOperations(RpsApiClient client) : base(client)
        {
        }

        /// <summary>
        ///     Gets the authority levels of a panel.
        /// </summary>
        public Task<RpsApiResponse<IList<AuthorityLevelModel>>> GetAuthorityLevelsInfoAsync(string panelId, CancellationToken cancellationToken = default)
        {
            return GetAsync<IList<AuthorityLevelModel>>(PanelPath(panelId, "authoritylevels"), cancellationToken);
        }
    }

    /// <summary>
    ///     The user groups of a panel.
    /// </summary>
    public class UserGroupsOperations : RpsApiOperations
    {
        internal UserGroupsOperations(RpsApiClient client) : base(client)
        {
        }

        /// <summary>
        ///     Gets the user groups of a panel.
        /// </summary>
        public Task<RpsApiResponse<IList<UserGroupModel>>> GetUserGroupsAsync(string panelId, CancellationToken cancellationToken = default)
        {
            return GetAsync<IList<UserGroupModel>>(PanelPath(panelId, "usergroups"), cancellationToken);
        }
    }

    /// <summary>
    ///     The languages of a panel.
    /// </summary>
    public class LanguagesOperations : RpsApiOperations
    {
        internal LanguagesOperations(RpsApiClient client) : base(client)
        {
        }

        /// <summary>
        ///     Gets the language settings of a panel.
        /// </summary>
        public Task<RpsApiResponse<LanguageSettingModel>> GetPanelLanguageSettingAsync(string panelId, CancellationToken cancellationToken = default)
        {
            return GetAsync<LanguageSettingModel>(PanelPath(panelId, "languages"), cancellationToken);
        }
    }
}
