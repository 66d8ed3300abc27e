using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Intrusion.Backend;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Rps.Client;
using Ixdalin.Intrusion.Rps.Client.Models;
using Ixdalin.Intrusion.Rps.Integration.Exceptions;
using Ixdalin.Intrusion.Rps.Integration.Services;
using Ixdalin.Intrusion.Rps.Integration.Synchronizer;
using Xunit;

namespace Ixdalin.Intrusion.Rps.Integration.Tests
{
    /// <summary>
    ///     The error paths that the jobs rest on.
    /// </summary>
    public class ErrorPathTests
    {
        [Fact]
        public async Task ExportRevertsDisabledOfflineAndPostponedPanels()
        {
            await using var backend = await Backend.StartAsync(Backend.PanelA);
            var synchronizer = backend.Get<IRpsSynchronizer>();
            var repository = backend.Get<IIntrusionRepository>();
            await synchronizer.ImportAsync(default);
            // Sends a reset to D through the API client, outside the synchronizer, which leaves a
            // task on D before the export runs.
            await backend.Get<IRpsApiClient>().Users.SetUsersToDefaultAsync(Backend.PanelD.ToString(), new DefaultUserModel());
            // Calling .Result blocks on each lookup. This holds the three aggregates whose edits
            // the export will try to send.
            var panels = new[] { Backend.PanelA, Backend.PanelC, Backend.PanelD }.Select(x => repository.GetAsync(x).Result).ToList();
            // Snapshot of each panel's users in RPS, used after the failed export to show that
            // nothing changed there.
            var before = panels.Select(x => backend.UsersInRps(x.Id)).ToList();

            foreach (var panel in panels)
            {
                // The same edit to user 1 on all three panels, so each panel has a pending change
                // for the export.
                panel.AddOrUpdateUser(new IntrusionUser(1, "Changed", "4444"));
            }

            var failure = await Assert.ThrowsAnyAsync<Exception>(() => synchronizer.ExportAsync(default));

            Assert.Equal("2 panels failed to be updated!", failure.Message);
            // The users in RPS match the snapshot for all three panels, so no failed panel left a
            // partial write behind.
            Assert.Equal(before, panels.Select(x => backend.UsersInRps(x.Id)));
            // The aggregates were rolled back as well: the edited name no longer appears in
            // memory.
            Assert.All(panels, x => Assert.DoesNotContain(x.Users, y => y.Name == "Changed"));
            // No domain events are left pending after the failed export.
            Assert.Empty(repository.UnitOfWork.CollectDomainEvents());
            // D kept its pending task alone, C failed its update offline without a fallback, A sent nothing.
            Assert.Equal(new[] { (Backend.PanelD, "PENDING"), (Backend.PanelC, "PANEL_OFF_LINE") }, backend.Rps.Tasks.Select(x => (Guid.Parse(x.PanelId), x.Status.StatusCode)));
        }

        [Fact]
        public async Task UnreachableRpsIsNotReadyAndRefusesImportAndExport()
        {
            await using var backend = await Backend.StartAsync();
            var synchronizer = backend.Get<IRpsSynchronizer>();
            // The container was built while RPS was up, so readiness here reflects the lost
            // connection rather than a bad setting.
            await backend.StopRpsAsync();

            Assert.False(synchronizer.IsReady);
            await Assert.ThrowsAnyAsync<Exception>(() => synchronizer.ImportAsync(default));
            await Assert.ThrowsAnyAsync<Exception>(() => synchronizer.ExportAsync(default));
        }

        [Fact]
        public async Task TaskTrackerFailsOnAFailedOrUnfinishedTaskAndStopsWaitingOnBadRequest()
        {
            await using var backend = await Backend.StartAsync();
            var tracker = backend.Get<IRpsTaskTracker>();
            var users = backend.Get<IRpsApiClient>().Users;
            var task = await users.SetUsersToDefaultAsync(Backend.PanelC.ToString(), new DefaultUserModel());

            // C's reset ends as PANEL_OFF_LINE, and the exception exposes that status code.
            var failure = await Assert.ThrowsAsync<RpsApiTaskException>(() => tracker.WaitAsync(Backend.PanelC, task.ReturnObject.TaskID, default));
            Assert.Equal("PANEL_OFF_LINE", failure.TaskStatus);

            // D's task stays pending beyond TaskMaxWaitTime.
            task = await users.SetUsersToDefaultAsync(Backend.PanelD.ToString(), new DefaultUserModel());
            // TaskMaxWaitTime is 3 in Backend's settings, so waiting on D's task, which never
            // leaves PENDING, ends in TimeoutException.
            await Assert.ThrowsAsync<TimeoutException>(() => tracker.WaitAsync(Backend.PanelD, task.ReturnObject.TaskID, default));

            var wait = tracker.WaitAsync(Backend.PanelC, "unknown-task", default);
            Assert.Same(wait, await Task.WhenAny(wait, Task.Delay(5000)));
            await wait;
        }

        [Fact]
        public async Task StartRefusesSettingsThatTheValidatorsRefuse()
        {
            var path = Path.GetTempFileName();
            try
            {
                // The endpoint is complete, but BulkSize 0 is outside the range that
                // ValidateOptions accepts, so Main returns exit code 1.
                File.WriteAllText(path, "{ \"RpsApiEndpoint\": { \"Address\": \"http://rps.invalid\", \"UserName\": \"admin\", \"Password\": \"secret\" }, \"RpsApiOptions\": { \"BulkSize\": 0 } }");
                Assert.Equal(1, await Program.Main(new[] { path }));

                // The Password is missing, so endpoint validation fails and Main again returns 1.
                File.WriteAllText(path, "{ \"RpsApiEndpoint\": { \"Address\": \"http://rps.invalid\", \"UserName\": \"admin\" } }");
                Assert.Equal(1, await Program.Main(new[] { path }));
            }
            finally
            {
                // Runs even when an assertion fails, so the temporary file is always removed.
                File.Delete(path);
            }
        }
    }
}
