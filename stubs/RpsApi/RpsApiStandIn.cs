// Stand-in for the RPS REST API, the remote programming server that commands the intrusion panels.
// It is not RPS: it serves the routes that Ixdalin.Intrusion.Rps.Client calls, from the data file that the setting
// "Data" names, so that the back end can run and be tested on this machine. Writes become scheduled tasks that change
// the panels' users when they run; an offline panel fails them with PANEL_OFF_LINE.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Ixdalin.Intrusion.Rps.Client.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.Intrusion.Rps.StandIn
{
    /// <summary>
    ///     The RPS API stand-in program.
    /// </summary>
    public static class RpsApiStandIn
    {
        /// <summary>
        ///     Runs the stand-in, e.g. with --urls http://127.0.0.1:9000.
        /// </summary>
        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        /// <summary>
        ///     Creates the stand-in with its state loaded from the data file; its <see cref="RpsApiState"/> is a service.
        /// </summary>
        /// <param name="args">The command line, e.g. --urls and --Data.</param>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var data = Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["Data"]);
            var state = new RpsApiState(JsonSerializer.Deserialize<List<RpsApiPanel>>(File.ReadAllText(data), JsonSerializerOptions.Web));
            builder.Services.AddSingleton(state);
            var app = builder.Build();

            app.MapPost("/rpsapi/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (form["grant_type"] != "password" || form["username"] != app.Configuration["UserName"] || form["password"] != app.Configuration["Password"])
                {
                    return Results.BadRequest(new { error = "invalid_grant" });
                }

                return Results.Ok(new { access_token = state.SignIn(), token_type = "bearer" });
            });

            app.Use(async (context, next) =>
            {
                if (context.Request.Path != "/rpsapi/token" && !state.IsSignedIn(context.Request.Headers.Authorization.ToString()))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }

                await state.Gate.WaitAsync();
                try
                {
                    state.RunDueTasks();
                    await next(context);
                }
                finally
                {
                    state.Gate.Release();
                }
            });

            app.MapGet("/rpsapi/api/subscriptions", () => Ok(new List<object>()));
            app.MapGet("/rpsapi/api/scheduledtasks", (int? tasksPerPage, string action, string panelId) =>
            {
                var tasks = state.Tasks.Where(x => (action == null || x.Action == action) && (panelId == null || Same(x.PanelId, panelId)))
                    .Take(tasksPerPage ?? int.MaxValue).ToList<ScheduledTaskModel>();
                return tasks.Count == 0 ? NotFound("No task found") : Ok(tasks);
            });
            app.MapGet("/rpsapi/api/scheduledtasks/{taskId}", (string taskId) =>
            {
                var task = state.Tasks.FirstOrDefault(x => x.TaskID == taskId);
                return task == null ? NotFound("No task found") : Ok<ScheduledTaskModel>(task);
            });
            app.MapGet("/rpsapi/api/panels", () => Ok(state.Panels.ToList<PanelDTO>()));

            var panel = app.MapGroup("/rpsapi/api/panels/{panelId}");
            panel.MapGet("cardtype", (string panelId) => Answer(state, panelId, x => Ok(new CardTypeModel { CardType = x.CardType })));
            panel.MapGet("areas", (string panelId) => Answer(state, panelId, x => Ok(x.Areas)));
            panel.MapGet("pointprofiles", (string panelId) => Answer(state, panelId, x => Ok(x.PointProfiles)));
            panel.MapGet("points", (string panelId) => Answer(state, panelId, x => Ok(x.Points)));
            panel.MapGet("authoritylevels", (string panelId) => Answer(state, panelId, x => Ok(x.AuthorityLevels)));
            panel.MapGet("usergroups", (string panelId) => Answer(state, panelId, x => Ok(x.UserGroups)));
            panel.MapGet("languages", (string panelId) => Answer(state, panelId, x => Ok(x.Languages)));
            panel.MapGet("users", (string panelId) => Answer(state, panelId, x => Ok(x.Users)));
            panel.MapGet("users/{index}", (string panelId, int index) => Answer(state, panelId, x =>
            {
                var user = x.Users.FirstOrDefault(y => y.Index == index);
                return user == null ? NotFound("No such user") : Ok(user.User);
            }));
            panel.MapPut("users", (string panelId, UpdateUserModel model) => Answer(state, panelId, x => Ok(state.Schedule(x, true, () =>
            {
                var taken = model.PanelUserList.FirstOrDefault(y => x.Users.Any(z => z.Index != y.Index && z.User.Passcode == y.User.Passcode));
                if (taken != null)
                {
                    return "PASSCODE_IN_USE";
                }

                foreach (var user in model.PanelUserList)
                {
                    var index = x.Users.FindIndex(y => y.Index == user.Index);
                    if (index < 0)
                    {
                        x.Users.Add(user);
                    }
                    else
                    {
                        x.Users[index] = user;
                    }
                }

                return null;
            }))));
            panel.MapPost("users/delete", (string panelId, string mode, DeleteUserModel model) => Answer(state, panelId, x => Ok(state.Schedule(x, mode != "UpdateDBOnly", () =>
            {
                x.Users.RemoveAll(y => model.PanelUserList.Any(z => z.Index == y.Index));
                return null;
            }))));
            panel.MapPost("users/default", (string panelId, DefaultUserModel model) => Answer(state, panelId, x => Ok(state.Schedule(x, true, () =>
            {
                x.Users.RemoveAll(y => y.Index != 0);
                return null;
            }))));

            return app;
        }

        private static IResult Answer(RpsApiState state, string panelId, Func<RpsApiPanel, IResult> answer)
        {
            var panel = state.Panels.FirstOrDefault(x => Same(x.Guid, panelId));
            return panel == null ? NotFound($"Panel {panelId} unknown") : answer(panel);
        }

        private static bool Same(string panelId, string other)
        {
            return string.Equals(panelId, other, StringComparison.OrdinalIgnoreCase);
        }

        private static IResult Ok<T>(T returnObject)
        {
            return Results.Ok(new RpsApiResponse<T> { ReturnCode = "SUCCESS", ReturnObject = returnObject });
        }

        private static IResult NotFound(string message)
        {
            return Results.BadRequest(new RpsApiResponse<object> { ReturnCode = "NOT_FOUND", ReturnMessage = message });
        }
    }
}
