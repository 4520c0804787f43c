using System;
using System.Net.Http;
using Autofac;
using Core.Common;
using Core.Contract;
using Core.Contract.LicenseCenter;
using Core.Contract.LicenseCenter.ConcurrentLicense;
using Core.Contract.LicenseCenter.ConcurrentLicense.Authorization;
using Core.Service.LicenseCenter;
using Core.Service.LicenseCenter.ConcurrentLicense;
using Core.Service.LicenseCenter.ConcurrentLicense.Authorization;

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
            var commands = new Commands(Console.Out);
            var help = Commands.IsHelp(args);
            if (help)
                commands.Run(args);

            AutofacDependencyInjector.Container = BuildContainer();
            var licenseService = AutofacDependencyInjector.ResolveService<IGarlelioLicenseService>();
            licenseService.CheckLicenseAsync().GetAwaiter().GetResult();
            if (!licenseService.IsLicensed)
            {
                Console.Error.WriteLine($"Not licensed (licence status: {licenseService.LicenseStatus}). " +
                                        "Put a valid *.privoraLicense file in the working folder.");
                return 3;
            }

            return help ? 0 : commands.Run(args);
        }

        public static IContainer BuildContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(new HttpClient());
            builder.RegisterType<DispatcherService>().As<IDispatcherService>().SingleInstance();
            builder.RegisterType<LicenseManager>().As<ILicenseManager>().SingleInstance();
            builder.RegisterType<JWTService>().As<IJWTService>().SingleInstance();
            builder.RegisterType<AuthenticationManager>().As<IAuthenticationManager>().SingleInstance();
            builder.RegisterType<ClientUserManager>().As<IClientUserManager>().SingleInstance();
            builder.RegisterType<ConcurrentLicenseService>().As<IConcurrentLicenseService>().SingleInstance();
            builder.RegisterType<GarlelioLicenseService>().As<IGarlelioLicenseService>().SingleInstance();
            return builder.Build();
        }
    }
}
