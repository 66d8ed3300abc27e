using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.Intrusion.Backend;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Rps.Integration.Services;
using Ixdalin.Intrusion.Rps.Integration.Synchronizer;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Ixdalin.Intrusion.Rps.Integration.Tests
{
    /// <summary>
    ///     One test a job, through the back end's container against the RPS stand-in.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public async Task StartImportsAndExportsATypedEditWithinACycle()
        {
            await using var backend = await Backend.StartAsync();
            var console = backend.Get<BackendConsole>();
            // Not awaited, so the console loop runs in the background while Execute feeds it
            // commands.
            var run = console.RunAsync(CancellationToken.None);

            // Sets user 5 on panel A with name Carl and passcode 5555; the loop below looks for
            // exactly this index and passcode pair in RPS.
            console.Execute($"user {Backend.PanelA} 5 Carl 5555");
            // Polls up to 100 times, 100 ms apart (about 10 s), until the export cycle has written
            // the user.
            for (var i = 0; i < 100 && !backend.UsersInRps(Backend.PanelA).Contains((5, "5555")); i++)
            {
                await Task.Delay(100);
            }

            // Ends the loop. Awaiting run lets the cycle finish before the asserts and before
            // disposal.
            console.Execute("quit");
            await run;
            Assert.Contains((5, "5555"), backend.UsersInRps(Backend.PanelA));
            Assert.Equal(PanelStates.Insync, backend.Get<PanelStateService>().GetState(Backend.PanelA));
        }

        [Fact]
        public async Task ImportAddsSupportedPanelsWithTheirPartsAndDeletesPanelsGoneFromRps()
        {
            await using var backend = await Backend.StartAsync();
            var repository = backend.Get<IIntrusionRepository>();
            var states = backend.Get<PanelStateService>();

            await backend.Get<IRpsSynchronizer>().ImportAsync(default);

            var panel = await repository.GetAsync(Backend.PanelA);
            Assert.Equal(("B5512", "IPanel_B5512", true, "Wiegand 26 Bit"), (panel.PanelType, panel.DeviceType, panel.RemoteUserSupported, panel.CardType));
            Assert.Equal(new[] { "Hall" }, panel.Areas.Select(x => x.Name));
            Assert.Equal(new[] { ("Door", true, "IPoint_Perimeter", (int?)1) }, panel.Points.Select(x => (x.Name, x.Bypassable, x.DeviceType, x.AreaNumber)));
            Assert.Equal(new[] { "Master" }, panel.AuthorityLevels.Select(x => x.Name));
            Assert.Equal(new[] { "Day" }, panel.UserGroups.Select(x => x.Name));
            Assert.Equal(new[] { "English", "Deutsch" }, panel.Languages.Select(x => x.Name));
            Assert.Equal(new[] { "9999" }, panel.ReservedPasscodes);
            Assert.Equal(new[] { "Anna", "Ben" }, panel.Users.Select(x => x.Name));
            var anna = panel.Users[0];
            Assert.Equal((IntrusionUser.LanguageCode.SecondLanguage, true, null, 1), (anna.Language, anna.RemoteAccess, anna.KeyFob, anna.AreaLevels[1]));
            // PanelB is enabled in this test and still not stored, so the import skips it.
            Assert.Null(await repository.GetAsync(Backend.PanelB));
            // A panel that has just been imported starts as Outdated, not Insync.
            Assert.Equal(PanelStates.Outdated, states.GetState(Backend.PanelA));

            backend.Rps.Panels.RemoveAll(x => Guid.Parse(x.Guid) == Backend.PanelD);
            await backend.Get<IRpsSynchronizer>().ImportAsync(default);

            Assert.Null(await repository.GetAsync(Backend.PanelD));
            Assert.Equal(PanelStates.Deleted, states.GetState(Backend.PanelD));
            Assert.NotNull(await repository.GetAsync(Backend.PanelA));
        }

        [Fact]
        public async Task ExportWritesAddedUpdatedAndDeletedUsers()
        {
            await using var backend = await Backend.StartAsync();
            var panel = await backend.ImportAsync(Backend.PanelA);

            // Net effect: Carl added at 3, Anna's passcode changed to 1212, Ben deleted at 2, and
            // Dora added and then deleted again at 4. The expected RPS list is therefore 0/9999,
            // 1/1212, 3/3333, and the user at index 0 is never touched.
            panel.AddOrUpdateUser(new IntrusionUser(3, "Carl", "3333"));
            panel.AddOrUpdateUser(new IntrusionUser(1, "Anna", "1212"));
            panel.DeleteUser(2);
            panel.AddOrUpdateUser(new IntrusionUser(4, "Dora", "4444"));
            panel.DeleteUser(4);
            await backend.Get<IRpsSynchronizer>().ExportAsync(default);

            Assert.Equal(new[] { (0, "9999"), (1, "1212"), (3, "3333") }, backend.UsersInRps(Backend.PanelA));
            Assert.Equal(PanelStates.Insync, backend.Get<PanelStateService>().GetState(Backend.PanelA));
            // A successful export leaves no pending domain events.
            Assert.Empty(backend.Get<IIntrusionRepository>().UnitOfWork.CollectDomainEvents());
        }

        [Fact]
        public async Task ExportFallsBackToResendingThenDeletingAllUsersAndRollsBack()
        {
            await using var backend = await Backend.StartAsync();
            var panel = await backend.ImportAsync(Backend.PanelA);

            // The passcode 9999 is already held by user 0 in RPS, so the update fails with
            // PASSCODE_IN_USE and starts the fallback that the comment below traces.
            panel.AddOrUpdateUser(new IntrusionUser(3, "Carl", "9999"));
            await Assert.ThrowsAnyAsync<Exception>(() => backend.Get<IRpsSynchronizer>().ExportAsync(default));

            // Update failed, deleted in RPS only, update failed again, all users but the installer deleted.
            Assert.Equal(new[] { "PASSCODE_IN_USE", "SUCCESS", "PASSCODE_IN_USE", "SUCCESS" }, backend.Rps.Tasks.Select(x => x.Status.StatusCode));
            // After the fallback only the user at index 0 is left in RPS.
            Assert.Equal(new[] { (0, "9999") }, backend.UsersInRps(Backend.PanelA));
            // The aggregate is rolled back to the imported users, so Carl is not kept in memory.
            Assert.Equal(new[] { "Anna", "Ben" }, panel.Users.Select(x => x.Name));
            Assert.Empty(backend.Get<IIntrusionRepository>().UnitOfWork.CollectDomainEvents());
        }

        [Fact]
        public async Task PanelNoLongerReferencedLosesAllUsersButTheInstaller()
        {
            // MarkNotReferenced on the imported panel makes the export remove every user except
            // the one at index 0.
            await using var backend = await Backend.StartAsync();
            (await backend.ImportAsync(Backend.PanelA)).MarkNotReferenced();
            await backend.Get<IRpsSynchronizer>().ExportAsync(default);

            Assert.Equal(new[] { (0, "9999") }, backend.UsersInRps(Backend.PanelA));
        }

        [Fact]
        public async Task PanelsAreListedWithTheirUsers()
        {
            await using var backend = await Backend.StartAsync();

            // With true, each panel comes back with its users. The keys are sorted below because
            // dictionary order is not guaranteed.
            var panels = (await backend.Get<IRpsApiAdapter>().GetAllPanelsAsync(true)).ToDictionary(x => x.Id);

            // PanelB is not listed even though all four panels are enabled.
            Assert.Equal(new[] { Backend.PanelA, Backend.PanelC, Backend.PanelD }, panels.Keys.OrderBy(x => x));
            Assert.Equal(new[] { "Anna", "Ben" }, panels[Backend.PanelA].Users.Select(x => x.Name));
            Assert.Equal(new[] { "Cleo" }, panels[Backend.PanelC].Users.Select(x => x.Name));
            Assert.Empty(panels[Backend.PanelD].Users);
        }

        [Fact]
        public void PanelCapabilitiesCoverTheSixSupportedTypesOnly()
        {
            // Built with default settings and no RPS running, since only the capability provider
            // is resolved.
            using var container = Program.BuildContainer(new BackendSettings(), NullLoggerFactory.Instance);
            var provider = container.Resolve<IPanelCapabilitiesProvider>();

            Assert.Equal(new[] { "B9512G", "B8512G", "B6512", "B5512", "B4512", "B3512" }, provider.GetAll().Select(x => x.PanelType));
            // Tuple order is MaxUsers, MaxPartitions, MaxRemoteKeypads, MaxOutputGroups.
            Assert.Equal((500, 8, 14, 8), Capabilities(provider.GetPanelCapabilities("B8512G")));
            Assert.Equal((10, 1, 14, 2), Capabilities(provider.GetPanelCapabilities("B3512")));
            // A panel type outside the six supported types throws ArgumentException.
            Assert.Throws<ArgumentException>(() => provider.GetPanelCapabilities("D9412GV4"));
        }

        /// <summary>
        /// Flattens the four limits into one tuple so that a single Assert.Equal compares them all.
        /// </summary>
        private static (int, int, int, int) Capabilities(PanelCapabilities x)
        {
            return (x.MaxUsers, x.MaxPartitions, x.MaxRemoteKeypads, x.MaxOutputGroups);
        }
    }
}
