using Autofac;
using Core.Contract;
using Core.Contract.Data.IO;
using Core.Contract.DependencyInjection;
using Core.Contract.Mailing;
using Core.Contract.RequirementsChecker.Operations;
using Core.Service.Data.IO;
using Core.Service.DependencyInjection;
using Core.Service.Mailing;
using Core.Service.RequirementsChecker.Operations;

namespace Core.Service
{
    /// <summary>
    /// The services that both starts, the program's and the requirements installer's, register:
    /// dependency injection, environment, files and folders, the support mail and the operations.
    /// </summary>
    public class CoreServicesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DependencyInjectionService>().As<IDependencyInjectionService>().SingleInstance();
            builder.RegisterType<EnvironmentService>().As<IEnvironmentService>().SingleInstance();
            builder.RegisterType<FileService>().As<IFileService>().SingleInstance();
            builder.RegisterType<DirectoryService>().As<IDirectoryService>().SingleInstance();
            builder.RegisterType<MailingService>().As<IMailingService>().SingleInstance();
            // The operations keep the history of their last run, so each caller gets its own.
            builder.RegisterType<ZipService>().As<IZipService>();
            builder.RegisterType<DownloadFileService>().As<IDownloadFileService>();
            builder.RegisterType<SetupInstallerService>().As<ISetupInstallerService>();
        }
    }
}
