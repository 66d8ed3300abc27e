using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Rps.Client;
using Ixdalin.Intrusion.Rps.Client.Models;
using Ixdalin.Intrusion.Rps.Integration.Configuration;
using Ixdalin.Intrusion.Rps.Integration.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Rest;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Rps.Integration.Services
{
    /// <summary>
    /// Provides access to RPS REST-API
    /// </summary>
    /// <seealso cref="Ixdalin.Intrusion.Rps.Integration.Services.IRpsApiAdapter" />
    internal class RpsApiAdapter : IRpsApiAdapter
    {
        private const string _defaultPriority = "NORMAL";
        /// <summary>
        /// This value does two jobs. It is the batch size when users are loaded per panel, and it
        /// is the concurrency limit for user update and delete batches. GetAllPanelsAsync reads
        /// only the first panel of each batch, so raising it above one would leave the other panels
        /// in each batch without users.
        /// </summary>
        private const int _maxUsersSyncThreads = 1;

        #region Member

        private readonly ILogger<RpsApiAdapter> _logger;
        private readonly IRpsApiClient _client;
        private readonly IRpsTaskTracker _taskTracker;
        private readonly HashSet<string> _supportedPanelTypes;
        private readonly int _maxPanelSyncThreads;
        private readonly int _bulkSize;

        #endregion

        #region Constructor(s)

        public RpsApiAdapter(ILogger<RpsApiAdapter> logger, IRpsApiClient client, IRpsTaskTracker taskTracker, RpsApiOptions options)
        {
            // Checked on its own because its fields are read below, not stored.
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _taskTracker = taskTracker ?? throw new ArgumentNullException(nameof(taskTracker));
            // A private copy, so later changes to the shared constant do not affect lookups here.
            _supportedPanelTypes = new HashSet<string>(PanelTypeConstants.SupportedPanelTypes);
            _maxPanelSyncThreads = options.MaxSyncPanels;
            _bulkSize = options.BulkSize;
        }

        #endregion

        #region IRpsApiAdapter implementation

        /// <inheritdoc cref="IRpsApiAdapter.IsApiAvailable"/>
        public bool IsApiAvailable
        {
            get
            {
                try
                {
                    // Any successful call serves as the probe. Wait() blocks the caller, and any
                    // exception, including the AggregateException from Wait, means unavailable.
                    _client.Subscriptions.GetAllSubscribesAsync().Wait();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <inheritdoc cref="IRpsApiAdapter.GetAllPanelsAsync(bool, CancellationToken)"/>
        public async Task<IEnumerable<IntrusionPanel>> GetAllPanelsAsync(bool includingUsers = false, CancellationToken cancellationToken = default)
        {
            IEnumerable<IntrusionPanel> panels;

            try
            {
                panels = await InternalGetAllPanelsAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                // Rethrown so the generic catch below does not turn caller cancellation into an
                // empty result.
                throw;
            }
            catch (Exception)
            {
                // Any other failure yields an empty panel list, so callers cannot tell an outage
                // from having no panels.
                panels = Array.Empty<IntrusionPanel>();
            }

            if (includingUsers)
            {
                // Each batch holds a single panel, and up to _maxPanelSyncThreads panels are
                // loaded at once. The wrapper turns each panel's failure into a TaskResult instead
                // of throwing, which is why the error callback does nothing.
                var tasks = await TaskExecutor.ExecuteAsync(panels.Batch(_maxUsersSyncThreads),
                    (IEnumerable<IntrusionPanel> batch) => InternalGetPanelUsersWrapperAsync(batch.First().Id, cancellationToken),
                    _maxPanelSyncThreads, cancellationToken, _ => { });

                // Panel IDs must be distinct here, because ToDictionary throws on a repeated key.
                var results = tasks.ToDictionary(x => x.PanelId, x => x);

                foreach (var panel in panels)
                {
                    // Cancellation is also captured inside each TaskResult, so it is rechecked
                    // here while merging.
                    cancellationToken.ThrowIfCancellationRequested();
                    if (results.TryGetValue(panel.Id, out var result))
                    {
                        if (result.Exception != null)
                        {
                            _logger.LogWarning("GetAllPanelsAsync(): Caught exception when receiving panel users: {0}", result.Exception.Message);
                        }
                        else if (result.Result.Any())
                        {
                            // A panel whose user load failed is still returned, just without
                            // users.
                            panel.Users.AddRange(result.Result);
                        }
                    }
                }
            }

            return panels;
        }

        /// <inheritdoc cref="IRpsApiAdapter.GetNumPendingScheduledTasksAsync(Guid, CancellationToken)"/>
        public async Task<int> GetNumPendingScheduledTasksAsync(Guid panelId, CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogDebug("Panel: {0} - Calling GetAllTaskStatusAsync() ...", panelId);
                var sw = Stopwatch.StartNew();

                // Only one record per page is requested, so the result tells callers whether any
                // pending task exists, not how many.
                var tasks = await _client.ScheduledTasks.GetAllTaskStatusAsync(tasksPerPage: 1, action: "PENDING", panelId: panelId.ToString(), cancellationToken: cancellationToken);
                sw.Stop();

                if (tasks.ReturnCode != "SUCCESS")
                {
                    throw new Exception($"Failed to retrieve tasks!{tasks.ReturnMessage}");
                }

                _logger.LogInformation("Panel: {0} - Called GetAllTaskStatus() took: {1}ms [{2} records]", panelId, sw.ElapsedMilliseconds, tasks.ReturnObject.Count);

                return tasks.ReturnObject.Where(x => x != null).Count(x => x.Action == "PENDING");
            }
            catch (TaskCanceledException ex)
            {
                _logger.LogWarning(ex, "Received timeout during retrieving of pending tasks");
                // Returning 1 makes a timeout look like work is still pending, so callers hold
                // off. Cancellation through the token also raises TaskCanceledException, so it
                // lands here too instead of propagating.
                return 1;
            }
            catch (HttpOperationException ex)
            {
                if (ex.Response.StatusCode != System.Net.HttpStatusCode.BadRequest)
                {
                    throw;
                }

                // Bad request exception indicates that nothing has been found.
                _logger.LogDebug("Panel: {0} - GetAllTaskStatusAsync() succeed (BadRequest)", panelId);
            }

            // Reached only after the BadRequest case, which is read as "no pending tasks".
            return 0;
        }

        /// <inheritdoc cref="IRpsApiAdapter.GetPanelUsersAsync(IntrusionPanel, CancellationToken)"/>
        public async Task<IEnumerable<IntrusionUser>> GetPanelUsersAsync(IntrusionPanel panel, CancellationToken cancellationToken = default)
        {
            if (panel == null)
            {
                throw new ArgumentNullException(nameof(panel));
            }

            try
            {
                return await InternalGetPanelUsersAsync(panel.Id, cancellationToken);
            }
            catch (Exception exc)
            {
                // Failures are logged and turned into an empty list, so an empty result may mean
                // either no users or an error.
                _logger.LogError(exc, "Panel: {0} - GetPanelUsersAsync() failed", panel.Id);
            }

            return Enumerable.Empty<IntrusionUser>();
        }

        /// <inheritdoc cref="IRpsApiAdapter.UpdateUsersAsync(Guid, IEnumerable{IntrusionUser}, CancellationToken)"/>
        public Task UpdateUsersAsync(Guid panelId, IEnumerable<IntrusionUser> users, CancellationToken cancellationToken = default)
        {
            if (users == null)
            {
                throw new ArgumentNullException(nameof(users));
            }

            // Users are sent in chunks of _bulkSize, one chunk at a time. Each chunk finishes only
            // after RPS reports its task done.
            return TaskExecutor.ExecuteAsync(users.Batch(_bulkSize), (IEnumerable<IntrusionUser> batch) => InternalUpdateUsersAsync(panelId, batch, cancellationToken),
                _maxUsersSyncThreads, cancellationToken);
        }

        /// <inheritdoc cref="IRpsApiAdapter.DeleteUsersAsync(Guid, IEnumerable{IntrusionUser}, bool, CancellationToken)"/>
        public Task DeleteUsersAsync(Guid panelId, IEnumerable<IntrusionUser> users, bool updateRpsDbOnly = false, CancellationToken cancellationToken = default)
        {
            if (users == null)
            {
                throw new ArgumentNullException(nameof(users));
            }

            // Batching works the same as in UpdateUsersAsync. updateRpsDbOnly is passed through to
            // every batch.
            return TaskExecutor.ExecuteAsync(users.Batch(_bulkSize), (IEnumerable<IntrusionUser> batch) => InternalDeleteUsersAsync(panelId, batch, updateRpsDbOnly, cancellationToken),
                _maxUsersSyncThreads, cancellationToken);
        }

        /// <inheritdoc cref="IRpsApiAdapter.DeleteAllUsersAsync(Guid, CancellationToken)"/>
        public async Task DeleteAllUsersAsync(Guid panelId, CancellationToken cancellationToken = default)
        {
            // Removes every user except the installer in a single RPS task, instead of deleting
            // users one batch at a time.
            var request = new DefaultUserModel()
            {
                ResetDefault = "DeleteAllKeepInstaller",
                Priority = _defaultPriority
            };

            _logger.LogDebug("Panel: {0} - Calling SetUsersToDefaultAsync() ...", panelId);
            var sw = Stopwatch.StartNew();
            var response = await _client.Users.SetUsersToDefaultAsync(panelId.ToString(), request, cancellationToken: cancellationToken);
            if (response.ReturnCode != "SUCCESS")
            {
                throw new Exception($"Failed to delete all users tasks!{response.ReturnMessage}");
            }
            // This figure covers only the request; the one logged below also includes waiting for
            // the RPS task.
            _logger.LogDebug("Panel: {0} - Called SetUsersToDefaultAsync() took: {1}ms", panelId, sw.ElapsedMilliseconds);
            // Returns only once RPS reports the task finished, so the caller sees the deletion as
            // completed.
            await _taskTracker.WaitAsync(panelId, response.ReturnObject.TaskID, cancellationToken);

            sw.Stop();
            _logger.LogInformation("Panel: {0} - Deleting all users took: {1}ms", panelId, sw.ElapsedMilliseconds);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Captures the panel's failure in the result so one bad panel does not fault the executor.
        /// Other panels keep loading.
        /// </summary>
        private async Task<TaskResult<IEnumerable<IntrusionUser>>> InternalGetPanelUsersWrapperAsync(Guid panelId, CancellationToken cancellationToken)
        {
            var result = new TaskResult<IEnumerable<IntrusionUser>>()
            {
                PanelId = panelId,
            };

            try
            {
                result.Result = await InternalGetPanelUsersAsync(panelId, cancellationToken);
            }
            catch (Exception exc)
            {
                result.Exception = exc;
            }

            return result;
        }

        private async Task<IEnumerable<IntrusionUser>> InternalGetPanelUsersAsync(Guid panelId, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("Panel: {0} - Calling GetAllUsersAsync() ...", panelId);
            var sw = Stopwatch.StartNew();

            var users = await _client.Users.GetAllUsersAsync(panelId.ToString().ToLower(), null, null, true, cancellationToken: cancellationToken);
            sw.Stop();

            if (users.ReturnCode != "SUCCESS")
            {
                throw new Exception($"Failed to load users! {users.ReturnMessage}");
            }

            _logger.LogDebug("Panel: {0} - Called GetAllUsersAsync() took: {1}ms", panelId, sw.ElapsedMilliseconds);

            var intrusionUsers = new Dictionary<int, IntrusionUser>();
            // Index 0 is excluded from the user list; its passcode is read separately as a
            // reserved passcode. Index must be set, or .Value throws. Entries with no user or no
            // passcode drop out as null. On a repeated ID the first entry wins.
            foreach (var user in users.ReturnObject
                .Where(x => x.Index.Value != 0)
                .Select(x => BuildUser(panelId, x))
                .Where(x => x != null))
            {
                if (intrusionUsers.ContainsKey(user.Id))
                {
                    _logger.LogWarning("Panel: {0} - Skipping duplicate user: {1}", panelId, user.Id);
                }
                else
                {
                    intrusionUsers.Add(user.Id, user);
                }
            }

            _logger.LogInformation("Panel: {0} - Loading all users took: {1}ms [{2} records]", panelId, sw.ElapsedMilliseconds, intrusionUsers.Count);
            return intrusionUsers.Values.ToList();
        }

        private IntrusionUser BuildUser(Guid panelId, PanelUserModel rpsUser)
        {
            return BuildUser(panelId, rpsUser.User, rpsUser.Index.Value);
        }

        private IntrusionUser BuildUser(Guid panelId, RPSApiUser rpsUser, int userId)
        {
            if (rpsUser == null)
            {
                return null;
            }

            // A slot without a passcode counts as unoccupied and yields no user.
            if (string.IsNullOrEmpty(rpsUser.Passcode))
            {
                return null;
            }

            // A missing name falls back to the slot number, for example "User 7".
            var userName = string.IsNullOrEmpty(rpsUser.UserName) ? $"User {userId}" : rpsUser.UserName;
            var user = new IntrusionUser(userId, userName, rpsUser.Passcode)
            {
                Language = (IntrusionUser.LanguageCode)(rpsUser.Language ?? 0),
                RemoteAccess = rpsUser.RemoteAccess == "Enabled",
                SiteCode = rpsUser.SiteCode ?? 0,
                AccessCode = rpsUser.AccessCode ?? 0,
                KeyFob = rpsUser.KeyFob == "0" ? null : rpsUser.KeyFob,
                AreaLevels = rpsUser.AreaLevels?.Select((x, i) => new
                {
                    Index = i,
                    Value = x
                })
                .ToDictionary(
                    x => x.Index + 1, y => y.Value.Value)
                    ?? new Dictionary<int, int>(),
                UserGroup = rpsUser.UserGroup ?? 0
            };

            return user;
        }

        private async Task<IReadOnlyList<IntrusionArea>> InternalGetAllAreasAsync(Guid panelId, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("Panel: {0} - Calling GetAllAreasV2Async() ...", panelId);
            var sw = Stopwatch.StartNew();

            var areas = await _client.Areas.GetAllAreasV2Async(panelId.ToString().ToLower(), null, null, cancellationToken);

            sw.Stop();

            if (areas.ReturnCode != "SUCCESS")
            {
                throw new Exception($"Failed to load panel data! {areas.ReturnMessage}");
            }

            _logger.LogInformation("Panel: {0} - GetAllAreasV2Async() took: {1}ms [{2} records]", panelId, sw.ElapsedMilliseconds, areas.ReturnObject.Count);

            var intrusionAreas = new Dictionary<int, IntrusionArea>();
            // Only areas explicitly switched on are kept; a null AreaOn counts as off. A missing
            // AreaNum throws and fails the whole panel.
            foreach (var rpsArea in areas.ReturnObject.Where(x => x.AreaOn == true))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var areaName = rpsArea.AreaNameText ?? $"Area {rpsArea.AreaNum!.Value}";
                var area = new IntrusionArea(rpsArea.AreaNum!.Value, areaName);
                if (intrusionAreas.ContainsKey(area.Id))
                {
                    _logger.LogWarning("Panel: {0} - Skipping duplicate area: {1}", panelId, area.Id);
                }
                else
                {
                    intrusionAreas.Add(area.Id, area);
                }
            }

            return intrusionAreas.Values.ToList();
        }

        private async Task<IReadOnlyList<IntrusionPoint>> InternalGetAllPointsAsync(Guid panelId, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("Panel: {0} - Calling GetPointProfile1Async() ...", panelId);
            var sw = Stopwatch.StartNew();

            var profilesResponse = await _client.PointProfiles.GetPointProfile1Async(panelId.ToString().ToLower(), null, null, cancellationToken);
            sw.Stop();

            if (profilesResponse.ReturnCode != "SUCCESS")
            {
                throw new Exception($"Failed to load point profiles! {profilesResponse.ReturnMessage}");
            }

            _logger.LogInformation("Panel: {0} - GetPointProfile1Async() took: {1}ms [{2} records]", panelId, sw.ElapsedMilliseconds, profilesResponse.ReturnObject.Count);
            // Profiles without an index are ignored. A repeated profile index makes ToDictionary
            // throw, which fails the whole panel.
            var profiles = profilesResponse.ReturnObject.Where(x => x.ProfileIndex.HasValue).ToDictionary(x => x.ProfileIndex.Value, y => y);

            _logger.LogDebug("Panel: {0} - Calling GetPointsAsync() ...", panelId);
            sw = Stopwatch.StartNew();

            var points = await _client.Points.GetPointsAsync(panelId.ToString().ToLower(), null, null, cancellationToken);
            sw.Stop();

            if (points.ReturnCode != "SUCCESS")
            {
                throw new Exception($"Failed to load panel data! {points.ReturnMessage}");
            }

            _logger.LogInformation("Panel: {0} - GetPointsAsync() took: {1}ms [{2} records]", panelId, sw.ElapsedMilliseconds, points.ReturnObject.Count);

            var intrusionPoints = new Dictionary<int, IntrusionPoint>();
            // Points with no profile or profile 0 are skipped. So are points whose profile is not
            // in the map (see the TryGetValue below).
            foreach (var rpsPoint in points.ReturnObject.Where(x => x.ProfileIndex.HasValue && x.ProfileIndex.Value != 0))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (profiles.TryGetValue(rpsPoint.ProfileIndex.Value, out var profile))
                {
                    var pointType = profile.PointType ?? "Unknown";
                    var pointName = rpsPoint.PointText ?? $"Point {rpsPoint.PointNumber.Value}";
                    var point = new IntrusionPoint(rpsPoint.PointNumber.Value, pointName,
                        profile.Bypassable.Value, $"IPoint_{pointType}", rpsPoint.AreaNumber);
                    if (intrusionPoints.ContainsKey(point.Id))
                    {
                        _logger.LogWarning("Panel: {0} - Skipping duplicate point: {1}", panelId, point.Id);
                    }
                    else
                    {
                        intrusionPoints.Add(point.Id, point);
                    }
                }
            }

            return intrusionPoints.Values.ToList();
        }

        private async Task<string> InternalGetCardTypeAsync(Guid panelId, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("Panel: {0} - Calling GetCardTypeAsync() ...", panelId);
            var sw = Stopwatch.StartNew();

            var response = await _client.Panels.GetCardTypeAsync(panelId.ToString(), cancellationToken);
            sw.Stop();

            if (response.ReturnCode != "SUCCESS")
            {
                throw new Exception($"Failed to load panel data! {response.ReturnMessage}");
            }

            // CardType may be null when the API returns no object; the count logged is then 0.
            _logger.LogInformation("Panel: {0} - GetCardTypeAsync() took: {1}ms [{2} records]", panelId, sw.ElapsedMilliseconds, response.ReturnObject != null ? 1 : 0);
            _logger.LogDebug("Panel: {0} - CardType: Name={1}", panelId, response.ReturnObject?.CardType);

            return response.ReturnObject?.CardType;
        }

        private async Task<IEnumerable<IntrusionAuthorityLevel>> InternalGetAuthorityLevelsAsync(Guid panelId, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug(
                "Panel: {0} - Calling GetAuthorityLevelsInfoAsync() ...", panelId);
            var sw = Stopwatch.StartNew();

            var authorityLevels = await _client.AuthorityLevel.GetAuthorityLevelsInfoAsync(panelId.ToString(), cancellationToken);
            sw.Stop();

            if (authorityLevels.ReturnCode != "SUCCESS")
            {
                throw new Exception($"Failed to load authority levels! {authorityLevels.ReturnMessage}");
            }

            _logger.LogInformation("Panel: {0} - GetAuthorityLevelsInfoAsync() took: {1}ms [{2} records]", panelId, sw.ElapsedMilliseconds, authorityLevels.ReturnObject.Count);

            var intrusionAuthorityLevels = new Dictionary<int, IntrusionAuthorityLevel>();
            foreach (var rpsAuthLvl in authorityLevels.ReturnObject)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Filter Level 0 (management) and 15 (installer).
                if (rpsAuthLvl.LevelNum != 0 && rpsAuthLvl.LevelNum != 15)
                {
                    var lvl = new IntrusionAuthorityLevel()
                    {
                        Id = rpsAuthLvl.LevelNum.Value,
                        Name = rpsAuthLvl.LevelName ?? "Level " + rpsAuthLvl.LevelNum.Value
                    };
                    if (intrusionAuthorityLevels.ContainsKey(lvl.Id))
                    {
                        _logger.LogWarning("Panel: {0} - Skipping duplicate authority level: {1}", panelId, lvl.Id);
                    }
                    else
                    {
                        intrusionAuthorityLevels.Add(lvl.Id, lvl);
                    }
                }
            }

            return intrusionAuthorityLevels.Values.ToList();
        }

        private async Task<IEnumerable<IntrusionUserGroup>> InternalGetUserGroupsAsync(Guid panelId, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("Panel: {0} - Calling GetUserGroupsAsync() ...", panelId);
            var sw = Stopwatch.StartNew();

            var userGroups = await _client.UserGroups.GetUserGroupsAsync(panelId.ToString(), cancellationToken);
            sw.Stop();

            if (userGroups.ReturnCode != "SUCCESS")
            {
                throw new Exception($"Failed to load user groups! {userGroups.ReturnMessage}");
            }

            _logger.LogInformation("Panel: {0} - GetUserGroupsAsync() took: {1}ms [{2} records]", panelId, sw.ElapsedMilliseconds, userGroups.ReturnObject.Count);

            var intrusionUserGroups = new Dictionary<int, IntrusionUserGroup>();
            foreach (var rpsUserGrp in userGroups.ReturnObject)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var userGroup = new IntrusionUserGroup()
                {
                    Id = rpsUserGrp.UserGroupNum.Value,
                    Name = rpsUserGrp.UserGroupName ?? "User Group " + rpsUserGrp.UserGroupNum.Value
                };
                if (intrusionUserGroups.ContainsKey(userGroup.Id))
                {
                    _logger.LogWarning("Panel: {0} - Skipping duplicate user group: {1}", panelId, userGroup.Id);
                }
                else
                {
                    intrusionUserGroups.Add(userGroup.Id, userGroup);
                }
            }

            return intrusionUserGroups.Values.ToList();
        }

        /// <summary>
        /// The result holds at most user 0's passcode. It is empty when that user has no passcode.
        /// </summary>
        private async Task<IEnumerable<string>> InternalGetPanelReservedPasscodesAsync(Guid panelId, CancellationToken cancellationToken = default)
        {
            var reservedPasscodes = new HashSet<string>();

            var installerUser = await InternalGetPanelUserAsync(panelId, 0, cancellationToken);

            if (installerUser != null && !string.IsNullOrEmpty(installerUser.Passcode))
            {
                reservedPasscodes.Add(installerUser.Passcode);
            }

            return reservedPasscodes;
        }

        private async Task<IntrusionUser> InternalGetPanelUserAsync(Guid panelId, int userId, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("Panel: {0} - Calling GetUserAsync() ...", panelId);
            var sw = Stopwatch.StartNew();

            var user = await _client.Users.GetUserAsync(panelId.ToString().ToLower(), userId, cancellationToken);
            sw.Stop();

            if (user.ReturnCode != "SUCCESS")
            {
                throw new Exception($"Failed to load users! {user.ReturnMessage}");
            }

            _logger.LogInformation("Panel: {0} - GetUserAsync() took: {1}ms [{2} records]", panelId, sw.ElapsedMilliseconds, 1);

            // userId is passed through, so user 0 with an empty name becomes "User 0".
            return BuildUser(panelId, user.ReturnObject, userId);
        }

        private async Task<IEnumerable<IntrusionLanguage>> InternalGetLanguagesAsync(Guid panelId, CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("Panel: {0} - Calling GetPanelLanguageSettingAsync() ...", panelId);
            var sw = Stopwatch.StartNew();

            var languages = await _client.Languages.GetPanelLanguageSettingAsync(panelId.ToString(), cancellationToken);
            sw.Stop();

            if (languages.ReturnCode != "SUCCESS")
            {
                throw new Exception($"Failed to load panel languages! {languages.ReturnMessage}");
            }

            _logger.LogInformation("Panel: {0} - GetPanelLanguageSetting() took: {1}ms [{2} records]", panelId, sw.ElapsedMilliseconds, 2);

            // IDs 1 and 2 are fixed and map to the panel's first and second language. The log line
            // above reports a constant 2 for the same reason.
            return new List<IntrusionLanguage>()
            {
                new IntrusionLanguage()
                {
                    Id = 1,
                    Name = languages.ReturnObject.FirstLanguage
                },
                new IntrusionLanguage()
                {
                    Id = 2,
                    Name = languages.ReturnObject.SecondLanguage
                }
            };
        }

        private async Task<IReadOnlyList<IntrusionPanel>> InternalGetAllPanelsAsync(CancellationToken cancellationToken = default)
        {
            _logger.LogDebug("Calling GetAllPanelsAsync() ...");
            var sw = Stopwatch.StartNew();

            var panels = await _client.Panels.GetAllPanelsAsync(cancellationToken: cancellationToken);
            sw.Stop();

            if (panels.ReturnCode != "SUCCESS")
            {
                throw new Exception($"Failed to load panel data! {panels.ReturnMessage}");
            }

            _logger.LogInformation("GetAllPanels() took: {1}ms [{2} records]", sw.ElapsedMilliseconds, panels.ReturnObject.Count);

            // Checked once before fanning out to the per-panel loads.
            cancellationToken.ThrowIfCancellationRequested();

            // Unsupported panel types are dropped before any per-panel calls are made.
            var tasks = panels.ReturnObject
                .Where(x => _supportedPanelTypes.Contains(x.PanelType))
                .ToList();

            // The executor gets no token, so cancellation reaches only the per-panel calls.
            // InternalGetPanelAsync catches every exception, including cancellation, and returns
            // null. A cancelled or failed panel therefore shows up as a missing entry, not as an
            // exception.
            return (await TaskExecutor.ExecuteAsync(tasks, (PanelDTO rpsPanel) => InternalGetPanelAsync(rpsPanel, cancellationToken),
                _maxPanelSyncThreads, default, exc => _logger.LogWarning(
                    "GetAllPanels(): Caught exception when receiving panel configuration: {0}", exc.Message)))
                .Where(x => x != null).ToList();
        }

        private async Task<IntrusionPanel> InternalGetPanelAsync(PanelDTO rpsPanel, CancellationToken cancellationToken = default)
        {
            try
            {
                // A missing or malformed GUID fails only this panel, through the catch below.
                if (rpsPanel.Guid == null)
                {
                    throw new ArgumentNullException(nameof(rpsPanel.Guid));
                }
                var panelId = Guid.Parse(rpsPanel.Guid);
                var name = rpsPanel.Name;
                var panelType = rpsPanel.PanelType;
                var deviceType = $"IPanel_{rpsPanel.PanelType}";
                var remoteUserSupported = rpsPanel.IsRemoteUserSupported.GetValueOrDefault();

                // The loads run one after another per panel; parallelism comes only from running
                // several panels at once.
                var areas = await InternalGetAllAreasAsync(panelId, cancellationToken);
                var points = await InternalGetAllPointsAsync(panelId, cancellationToken);
                var cardType = await InternalGetCardTypeAsync(panelId, cancellationToken);
                var authorityLevels = await InternalGetAuthorityLevelsAsync(panelId, cancellationToken);
                var userGroups = await InternalGetUserGroupsAsync(panelId, cancellationToken);
                var languages = await InternalGetLanguagesAsync(panelId, cancellationToken);
                var reservedPasscodes = await InternalGetPanelReservedPasscodesAsync(panelId, cancellationToken);
                // Users start as null here; GetAllPanelsAsync adds them later when includingUsers
                // is set.
                return new IntrusionPanel(panelId, name, panelType, deviceType, remoteUserSupported, cardType, areas, points, users: null, authorityLevels, userGroups, languages, reservedPasscodes);
            }
            catch (Exception exc)
            {
                // Any failure in any of the per-panel loads discards the whole panel, so a panel
                // is returned either complete or not at all.
                _logger.LogError(exc, "Panel: " + rpsPanel.Guid + " - Failed to process panel provided by RPS-API.");
                return null;
            }
        }

        private async Task InternalUpdateUsersAsync(Guid panelId, IEnumerable<IntrusionUser> users, CancellationToken cancellationToken = default)
        {
            var panelUsers = users
                .Where(x => x.Id > 0 && x.Id <= 2000)   // Ignore messing user (id=0) and ids above 2000
                .Select(x => new PanelUserModel()
                {
                    Index = x.Id,
                    User = new RPSApiUser()
                    {
                        UserName = x.Name,
                        Passcode = x.Passcode,
                        Language = (int)x.Language,
                        AreaLevels = x.AreaLevels.OrderBy(y => y.Key).Select(y => (int?)y.Value).ToList(),
                        SiteCode = x.SiteCode,
                        AccessCode = x.AccessCode,
                        KeyFob = x.KeyFob ?? "0",
                        RemoteAccess = x.RemoteAccess ? "Enabled" : "Disabled",
                        UserGroup = x.UserGroup
                    }
                })
                .ToList();

            var request = new UpdateUserModel()
            {
                PanelUserList = panelUsers,
                Priority = _defaultPriority
            };

            _logger.LogInformation("Panel: {0} - Updating users [Records: {1}]", panelId, panelUsers.Count);
            if (panelUsers.Any(x => x.Index == 0))
            {
                throw new Exception($"Updating user with id=0 is not allowed");
            }
            _logger.LogDebug("Panel: {0} - Calling UpdateUserV2Async() ...", panelId);
            var sw = Stopwatch.StartNew();
            var response = await _client.Users.UpdateUserV2Async(panelId.ToString(), request, cancellationToken: cancellationToken);
            if (response.ReturnCode != "SUCCESS")
            {
                throw new Exception($"Failed to update users! {response.ReturnMessage}");
            }
            // The stopwatch keeps running through this wait, so the logged time covers the request
            // plus the RPS task.
            await _taskTracker.WaitAsync(panelId, response.ReturnObject.TaskID, cancellationToken);

            sw.Stop();

            _logger.LogInformation("Panel: {0} - Updating users took: {1}ms [Records: {2}]", panelId, sw.ElapsedMilliseconds, panelUsers.Count);
        }

        private async Task InternalDeleteUsersAsync(Guid panelId, IEnumerable<IntrusionUser> users, bool updateRpsDbOnly = false, CancellationToken cancellationToken = default)
        {
            // Only index and passcode are sent to identify each user being deleted.
            var panelUsers = users
                .Where(x => x.Id > 0)   // Ignore messing user (id=0)
                .Select(x => new PanelUserBasicModel()
                {
                    Index = x.Id,
                    User = new RPSApiUserBasic()
                    {
                        Passcode = x.Passcode
                    }
                })
                .ToList();

            var request = new DeleteUserModel()
            {
                PanelUserList = panelUsers,
                Priority = _defaultPriority,
            };

            // Null when false, so the delete goes through the panel as well as the RPS database.
            var queryString = updateRpsDbOnly ? "UpdateDBOnly" : default;

            _logger.LogInformation("Panel: {0} - Deleting users [Records: {1}]", panelId, panelUsers.Count);

            _logger.LogDebug("Panel: {0} - Calling DeleteUserAsync() ...", panelId);
            var sw = Stopwatch.StartNew();
            var response = await _client.Users.DeleteUserAsync(panelId.ToString(), request, queryString, cancellationToken);
            if (response.ReturnCode != "SUCCESS")
            {
                throw new Exception($"Failed to delete users! {response.ReturnMessage}");
            }
            // Each delete batch completes only when RPS reports its task done.
            await _taskTracker.WaitAsync(panelId, response.ReturnObject.TaskID, cancellationToken);

            sw.Stop();

            _logger.LogInformation("Panel: {0} - Deleting users took: {1}ms [Records: {2}]", panelId, sw.ElapsedMilliseconds, panelUsers.Count);
        }

        #endregion

        /// <summary>
        /// Task result.
        /// </summary>
        private class TaskResult<O>
        {
            /// <summary>
            /// Gets or sets the panel ID.
            /// </summary>
            public Guid PanelId { get; set; }

            /// <summary>
            /// Gets or sets the result.
            /// </summary>
            public O Result { get; set; }

            /// <summary>
            /// Gets or sets the exception.
            /// </summary>
            public Exception Exception { get; set; }
        }
    }
}
