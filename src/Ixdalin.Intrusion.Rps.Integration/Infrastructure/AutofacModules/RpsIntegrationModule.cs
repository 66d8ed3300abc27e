using System.Diagnostics.CodeAnalysis;
using Autofac;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Rps.Client;
using Ixdalin.Intrusion.Rps.Integration.Provider;
using Ixdalin.Intrusion.Rps.Integration.Seeder;
using Ixdalin.Intrusion.Rps.Integration.Synchronizer;
using Ixdalin.Intrusion.Rps.Integration.Services;

namespace Ixdalin.Intrusion.Rps.Integration.Infrastructure.AutofacModules
{
    /// <summary>
    ///     The Rps ApiEndpoint Autofac module. Registers specific dependency injections for the Rps Api
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class RpsIntegrationModule : Module
    {
        /// <summary>
        ///     Models the actual registration of services.
        /// </summary>
        /// <param name="builder">The Autofac container builder.</param>
        protected override void Load(ContainerBuilder builder)
        {
            // Registrations without a lifetime call use Autofac's default of one instance per
            // dependency, so every resolve gets a new object.
            builder.RegisterType<IntrusionRepositorySeeder>()
                .As<IIntrusionRepositorySeeder>();

            // Provides separate instances of IRpsPanelUserSynchronizer
            builder.RegisterType<RpsPanelUserSynchronizer>()
                .As<IRpsPanelUserSynchronizer>();

            // Provides separate instances of IRpsPanelSynchronizer
            builder.RegisterType<RpsPanelSynchronizer>()
                .As<IRpsPanelSynchronizer>();

            // Provides a single instance of IRpsApiClientFactory.
            builder
                .RegisterType<RpsApiClientFactory>()
                .As<IRpsApiClientFactory>()
                .SingleInstance();

            // Components resolved inside the same lifetime scope share one adapter and one task
            // tracker.
            builder
                .RegisterType<RpsApiAdapter>()
                .As<IRpsApiAdapter>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<RpsTaskTracker>()
                .As<IRpsTaskTracker>()
                .InstancePerLifetimeScope();

            // A new synchronizer is created on every resolve.
            builder.RegisterType<RpsSynchronizer>()
                .As<IRpsSynchronizer>();

            // The provider builds its table in the constructor, so each lifetime scope builds its
            // own copy.
            builder.RegisterType<PanelCapabilityProvider>()
                .As<IPanelCapabilitiesProvider>()
                .InstancePerLifetimeScope();
        }
    }
}
