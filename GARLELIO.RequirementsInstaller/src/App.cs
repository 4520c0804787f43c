using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Core.Common;
using Core.Contract.Data;
using Core.Contract.Data.Engines;
using Core.Contract.Interfaces.Mvvm;
using Core.Contract.RequirementsChecker;
using Core.Contract.RequirementsChecker.Operations;
using Core.Service;
using Core.Service.Data;
using Core.Service.Mvvm;
using Core.Service.RequirementsChecker;
using GARLELIO.Services.Data.ContextBase;

namespace GARLELIO.RequirementsInstaller
{
    /// <summary>
    /// The installer's start: builds the service container, then checks each requirement in turn
    /// and downloads and installs what is missing, GARLELIO's own setup last. The first installer
    /// that fails stops the run; its logs are zipped and the feedback window opens to send them.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            AutofacDependencyInjector.Container = BuildContainer();
            var app = new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            app.Startup += async (s, e) =>
            {
                await app.InstallRequirementsAsync();
                app.Shutdown();
            };
            app.Run();
        }

        public static IContainer BuildContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<CoreServicesModule>();
            builder.RegisterType<DisplayMessageService>().As<IDisplayMessageService>().SingleInstance();
            builder.RegisterType<SqlServerService>().As<ISqlServerService>().SingleInstance();
            builder.RegisterType<GeneralConfigurationService>().As<IGeneralConfigurationService>().SingleInstance();
            // The checkers keep the history of their last run, so each caller gets its own.
            builder.RegisterType<DotNetCheckerService>().As<IDotNetCheckerService>();
            builder.RegisterType<AccessConnectivityCheckerService>().As<IAccessConnectivityCheckerService>();
            builder.RegisterType<GeoCoderCheckerService>().As<IGeoCoderCheckerService>();
            return builder.Build();
        }

        private async Task InstallRequirementsAsync()
        {
            var installers = new (Installer installer, string downloadLink)[]
            {
                (new DotNetInstaller(), RequirementsInstallersConfiguration.DotNet40),
                (new AccessConnectivityEngineInstaller(), RequirementsInstallersConfiguration.AccessConnectivityEngineX64),
                (new GeoCoderInstaller(), RequirementsInstallersConfiguration.GeoCoder),
                (new GARLELIOInstaller(), RequirementsInstallersConfiguration.GARLELIOInstallerX64),
            };

            foreach (var (installer, downloadLink) in installers)
            {
                var installed = installer.Check()
                    || (await installer.DownloadAsync(downloadLink, CancellationToken.None)
                        && await installer.InstallAsync(CancellationToken.None));
                await installer.SaveInstallerLogsAsync();
                if (!installed)
                {
                    await SendFeedbackAsync(installer);
                    return;
                }
            }

            AutofacDependencyInjector.ResolveService<IDisplayMessageService>().ShowMessage("All requirements are installed.");
        }

        /// <summary>
        /// Zips the installers' logs beside the logs folder and opens the feedback window with the
        /// failure as the comment.
        /// </summary>
        private static async Task SendFeedbackAsync(Installer installer)
        {
            var logZipFilePath = Path.Combine(installer.WorkingDirectory, "InstallerLogs.zip");
            var zipService = AutofacDependencyInjector.ResolveService<IZipService>();
            await zipService.ZipAsync(new ZipInput
            {
                SourceDirectory = installer.LogsDirectory,
                SearchPattern = "*.log",
                SearchOption = SearchOption.TopDirectoryOnly,
                ZipFilePath = logZipFilePath
            }, CancellationToken.None);

            var comment = $"{installer.Name ?? installer.GetType().Name} failed: {installer.CheckerProgress?.RawMessage}";
            new FeedbackViewModel(logZipFilePath, comment).View.ShowDialog();
        }
    }
}
