using System;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using Ixdalin.Intrusion.Domain.Common;
using Ixdalin.Intrusion.Rps.Client;
using Ixdalin.Intrusion.Rps.Integration.Infrastructure.AutofacModules;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Intrusion.Backend
{
    /// <summary>
    ///     The start of the back end: validates the settings, builds the container and runs the sync cycle.
    /// </summary>
    public static class Program
    {
        /// <summary>
        ///     Runs the back end until quit.
        /// </summary>
        /// <param name="args">Optional: the path of the settings file, appsettings.json beside the program by default.</param>
        /// <returns>0, or 1 when the settings are refused.</returns>
        public static async Task<int> Main(string[] args)
        {
            BackendSettings settings;
            try
            {
                settings = BackendSettings.Load(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
                settings.RpsApiEndpoint.Validate();
                settings.RpsApiOptions.ValidateOptions();
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine($"Settings refused: {exc.Message}");
                return 1;
            }

            using var loggerFactory = LoggerFactory.Create(x => x.AddSimpleConsole(y => y.SingleLine = true));
            await using var container = BuildContainer(settings, loggerFactory);
            var console = container.Resolve<BackendConsole>();
            _ = Task.Run(() => console.ReadCommandsAsync(Console.In));
            await console.RunAsync(default);
            return 0;
        }

        /// <summary>
        ///     Builds the container: logging, the RPS integration, the RPS client and the back end's own domain services.
        /// </summary>
        /// <param name="settings">The settings; validated by the caller.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public static IContainer BuildContainer(BackendSettings settings, ILoggerFactory loggerFactory)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            var endpoint = settings.RpsApiEndpoint;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory)));
            builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>)).SingleInstance();
            builder.RegisterModule<RpsIntegrationModule>();
            builder.RegisterInstance(settings.RpsApiOptions);
            builder.Register(x => x.Resolve<IRpsApiClientFactory>().Create(endpoint.Address, endpoint.AuthorityUrl, endpoint.UserName, endpoint.Password))
                .As<IRpsApiClient>()
                .SingleInstance();
            builder.RegisterType<InMemoryIntrusionRepository>().As<IIntrusionRepository>().SingleInstance();
            builder.RegisterType<PanelStateService>().As<IPanelStateService>().AsSelf().SingleInstance();
            builder.RegisterInstance(new PanelsEnabledService(settings.EnabledPanels)).As<IPanelsEnabledService>();
            builder.RegisterType<BackendConsole>().SingleInstance();
            return builder.Build();
        }
    }
}
