using System;
using System.Configuration;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Core.Contract.Data.Engines;
using Core.Contract.Interfaces.Mvvm;
using Core.Contract.RequirementsChecker;
using Core.Service;
using Core.Service.Data.Engines;
using Core.Service.Mvvm;
using Core.Service.RequirementsChecker;
using Autofac;
using Core.Common;
using Core.Contract;
using Core.Contract.Data;
using Core.Contract.LicenseCenter;
using Core.Contract.LicenseCenter.ConcurrentLicense;
using Core.Contract.LicenseCenter.ConcurrentLicense.Authorization;
using Core.Service.LicenseCenter;
using Core.Service.LicenseCenter.ConcurrentLicense;
using Core.Service.LicenseCenter.ConcurrentLicense.Authorization;
using Core.Service.Spitfire;
using GARLELIO.Services.Data.Contract;
using GARLELIO.Services.Data.ContextBase;

namespace GARLELIO
{
    public static class Program
    {
        /// <summary>
        /// Builds the service container, checks the licence and only then runs the command;
        /// --help lists the commands first, and still reports an unlicensed state.
        /// </summary>
        public static int Main(string[] args)
        {
            // Help output goes to the same writer the commands use; it is printed before the
            // container is built, so it shows even when licensing then fails.
            var commands = new Commands(Console.Out);
            var help = Commands.IsHelp(args);
            if (help)
                commands.Run(args);

            // The static container must be set before any ResolveService call, including those
            // made later by the commands.
            AutofacDependencyInjector.Container = BuildContainer();
            var licenseService = AutofacDependencyInjector.ResolveService<IGarlelioLicenseService>();
            // Blocks until the async check finishes, so IsLicensed and LicenseStatus are read only
            // after it completes.
            licenseService.CheckLicenseAsync().GetAwaiter().GetResult();
            if (!licenseService.IsLicensed)
            {
                Console.Error.WriteLine($"Not licensed (licence status: {licenseService.LicenseStatus}). " +
                                        "Put a valid *.privoraLicense file in the working folder.");
                // Exit code 3 is kept apart from 2 (wrong arguments) and 1 (operation not
                // completed).
                return 3;
            }

            // With --help the commands have already run once, so they are not run again.
            return help ? 0 : commands.Run(args);
        }

        public static IContainer BuildContainer()
        {
            var builder = new ContainerBuilder();
            // One HttpClient instance is shared by every service that takes it.
            builder.RegisterInstance(new HttpClient());
            builder.RegisterModule<CoreServicesModule>();
            builder.RegisterType<SettingsService>().As<ISettingsService>().SingleInstance();
            builder.RegisterType<SqlServerLocalDbCheckerService>().As<ISqlServerLocalDbCheckerService>();
            builder.RegisterType<SqlServerLocalDbService>().As<ISqlServerLocalDbService>().SingleInstance();
            builder.RegisterType<BackgroundWorkerService>().As<IBackgroundWorkerService>();
            builder.RegisterType<Core.Service.Styles.GeoStyleService>().As<Core.Contract.Styles.Interfaces.IGeoStyleService>().SingleInstance();
            // Type.GetType with an assembly-qualified name returns null when the assembly cannot
            // be loaded, so the check itself does not throw where WPF is absent.
            if (Type.GetType("System.Windows.MessageBox, PresentationFramework") != null)
                RegisterWpfServices(builder);
            builder.RegisterType<DispatcherService>().As<IDispatcherService>().SingleInstance();
            builder.RegisterType<LicenseManager>().As<ILicenseManager>().SingleInstance();
            builder.RegisterType<JWTService>().As<IJWTService>().SingleInstance();
            builder.RegisterType<AuthenticationManager>().As<IAuthenticationManager>().SingleInstance();
            builder.RegisterType<ClientUserManager>().As<IClientUserManager>().SingleInstance();
            builder.RegisterType<ConcurrentLicenseService>().As<IConcurrentLicenseService>().SingleInstance();
            builder.RegisterType<GarlelioLicenseService>().As<IGarlelioLicenseService>().SingleInstance();

            // The project database (SQL Server): the active project's connection comes from the
            // setting ActiveProjectConnectionString of GARLELIO.dll.config.
            var activeProjectConnection = ConfigurationManager.AppSettings["ActiveProjectConnectionString"];
            // A missing or empty setting leaves ActiveProject as it was. A set value replaces it
            // while the container is being built, before any service is resolved.
            if (!string.IsNullOrEmpty(activeProjectConnection))
                ApplicationLifeTimeService.ActiveProject = new Project { ConnectionString = activeProjectConnection };
            builder.RegisterType<DbConnectionService>().As<IDbConnectionService>().SingleInstance();
            // One shared instance answers both interfaces.
            builder.RegisterType<GARLELIODbConnectionFactory>().As<ITRACCDbConnectionFactory>().As<System.Data.Entity.Infrastructure.IDbConnectionFactory>().SingleInstance();
            builder.RegisterType<DbCommandFactory>().As<IDbCommandFactory>().SingleInstance();
            builder.RegisterType<SqlServerService>().As<ISqlServerService>().SingleInstance();
            builder.RegisterType<DbEngineConnectivityService>().As<IDbEngineConnectivityService>().SingleInstance();
            builder.RegisterType<SqlManagementObjectFactory>().As<ISqlManagementObjectFactory>().SingleInstance();
            builder.RegisterType<TRACCDbContextFactory>().As<ITRACCDbContextFactory>().SingleInstance();
            // Registered last; under Autofac, a later registration of the same service becomes the
            // default over the ones above.
            builder.RegisterModule<SpitfireServicesModule>();
            return builder.Build();
        }

        /// <summary>
        /// The services that show WPF windows, registered only where WPF is there. Apart, so that
        /// BuildContainer runs where their types can't be loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterWpfServices(ContainerBuilder builder)
        {
            builder.RegisterType<DisplayMessageService>().As<IDisplayMessageService>().SingleInstance();
        }
    }
}
