using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.Intrusion.Backend;
using Ixdalin.Intrusion.Domain.AggregatesModel.IntrusionPanelsAggregate;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Rps.Integration.Configuration;
using Ixdalin.Intrusion.Rps.Integration.Synchronizer;
using Ixdalin.Intrusion.Rps.StandIn;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;

namespace Ixdalin.Intrusion.Rps.Integration.Tests
{
    /// <summary>
    ///     The back end's own container against an RPS stand-in on a free loopback port, with the data of rps-data.json.
    /// </summary>
    internal sealed class Backend : IAsyncDisposable
    {
        public static readonly Guid PanelA = Guid.Parse("00000000-0000-0000-0000-00000000000a");
        public static readonly Guid PanelB = Guid.Parse("00000000-0000-0000-0000-00000000000b");
        public static readonly Guid PanelC = Guid.Parse("00000000-0000-0000-0000-00000000000c");
        public static readonly Guid PanelD = Guid.Parse("00000000-0000-0000-0000-00000000000d");

        private readonly WebApplication _rps;

        private Backend(WebApplication rps, IContainer container)
        {
            _rps = rps;
            Container = container;
        }

        public IContainer Container { get; }

        /// <summary>
        /// Resolved again on each access. Tests change this object directly, as with
        /// Panels.RemoveAll, to alter what the back end sees on its next call.
        /// </summary>
        public RpsApiState Rps => _rps.Services.GetRequiredService<RpsApiState>();

        public static async Task<Backend> StartAsync(params Guid[] disabledPanels)
        {
            var rps = RpsApiStandIn.Create(new[]
            {
                "--urls", "http://127.0.0.1:0", "--Data", Path.Combine(AppContext.BaseDirectory, "rps-data.json"),
                "--UserName", "admin", "--Password", "secret", "--Logging:LogLevel:Default", "Warning"
            });
            await rps.StartAsync();
            var settings = new BackendSettings
            {
                RpsApiEndpoint = new RpsApiEndpoint(rps.Urls.Single(), "admin", "secret"),
                RpsApiOptions = new RpsApiOptions { PanelSyncDelay = 1, TaskCheckDelay = 0, TaskMaxWaitTime = 3 },
                EnabledPanels = new[] { PanelA, PanelB, PanelC, PanelD }.Except(disabledPanels).ToList()
            };
            return new Backend(rps, Program.BuildContainer(settings, NullLoggerFactory.Instance));
        }

        public T Get<T>()
        {
            return Container.Resolve<T>();
        }

        /// <summary>
        ///     Imports the panels and gives one of them from the repository.
        /// </summary>
        public async Task<IntrusionPanel> ImportAsync(Guid panelId)
        {
            // Imports every enabled panel, not only panelId. The lookup afterwards can return null
            // for a panel that the import did not store.
            await Get<IRpsSynchronizer>().ImportAsync(default);
            return await Get<IIntrusionRepository>().GetAsync(panelId);
        }

        /// <summary>
        ///     The users that the stand-in holds for a panel, by index.
        /// </summary>
        public List<(int Index, string Passcode)> UsersInRps(Guid panelId)
        {
            var panel = Rps.Panels.Single(x => Guid.Parse(x.Guid) == panelId);
            // Index.Value throws on a user without an index. Ordering by index gives a stable
            // sequence that tests can compare with Assert.Equal.
            return panel.Users.Select(x => (x.Index.Value, x.User.Passcode)).OrderBy(x => x.Item1).ToList();
        }

        public Task StopRpsAsync()
        {
            // Stops the listener but leaves _rps undisposed, so the back end sees an unreachable
            // RPS and DisposeAsync still disposes it later.
            return _rps.StopAsync();
        }

        public async ValueTask DisposeAsync()
        {
            await Container.DisposeAsync();
            await _rps.DisposeAsync();
        }
    }
}
