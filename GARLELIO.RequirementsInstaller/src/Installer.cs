using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Core.Contract.RequirementsChecker.Operations;
using Core.Service.RequirementsChecker.Operations;

namespace GARLELIO.RequirementsInstaller
{
    /// <summary>
    /// Base of the requirement installers: Check tells whether the requirement is already there,
    /// DownloadAsync fetches its setup into WorkingDirectory, InstallAsync installs what was
    /// downloaded, and SaveInstallerLogsAsync writes the history into LogsDirectory. The reports go
    /// to History and to ProgressChangedCommand, as in every operation.
    /// </summary>
    public abstract class Installer : OperationBase
    {
        protected Installer()
        {
            DownloadFileService = DependencyInjectionService.Resolve<IDownloadFileService>();
            ZipService = DependencyInjectionService.Resolve<IZipService>();
            InstallerService = DependencyInjectionService.Resolve<ISetupInstallerService>();
            DownloadedFiles = new List<string>();
            WorkingDirectory = Path.Combine(Path.GetTempPath(), "GARLELIORequirementsInstaller");
            // The password of the downloaded setup zips is the setting DownloadedSetupFilePassword
            // of GARLELIO.RequirementsInstaller.dll.config, which the user sets.
            DownloadedSetupFilePassword = ConfigurationManager.AppSettings[nameof(DownloadedSetupFilePassword)];
        }

        public string Name { get; protected set; }

        public OperationProgress CheckerProgress { get; set; }

        public List<string> DownloadedFiles { get; }

        public string RequirementDownloadLink { get; protected set; }

        public string WorkingDirectory { get; protected set; }

        public string LogsDirectory => Path.Combine(WorkingDirectory, "Logs");

        protected string DownloadedSetupFilePassword { get; }

        protected IDownloadFileService DownloadFileService { get; }

        protected IZipService ZipService { get; }

        protected ISetupInstallerService InstallerService { get; }

        /// <summary>
        /// True when the requirement is there already. Without a check of its own, an installer
        /// always installs.
        /// </summary>
        public virtual bool Check() => false;

        /// <summary>
        /// Takes the download link (from RequirementsInstallersConfiguration) and makes sure the
        /// working directory exists; the subclass downloads.
        /// </summary>
        public virtual Task<bool> DownloadAsync(string downloadLink, CancellationToken token)
        {
            RequirementDownloadLink = downloadLink;
            DownloadedFiles.Clear();
            if (!DirectoryService.Exists(WorkingDirectory))
            {
                DirectoryService.CreateDirectory(WorkingDirectory);
            }

            return Task.FromResult(true);
        }

        public virtual Task<bool> InstallAsync(CancellationToken token) => Task.FromResult(true);

        public virtual Task SaveInstallerLogsAsync() => Task.CompletedTask;

        /// <summary>
        /// Writes the checker's history, then the installer's, into LogsDirectory/installerName.log.
        /// </summary>
        protected Task SaveInstallerLogsAsync(string installerName, List<string> checkerHistory, List<string> installerHistory)
        {
            if (!DirectoryService.Exists(LogsDirectory))
            {
                DirectoryService.CreateDirectory(LogsDirectory);
            }

            var lines = (checkerHistory ?? new List<string>()).Concat(installerHistory ?? new List<string>());
            FileService.WriteAllText(Path.Combine(LogsDirectory, installerName + ".log"), string.Join(Environment.NewLine, lines));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Setups install only from an elevated process; otherwise a failure is reported.
        /// </summary>
        protected bool DoesUserHaveAdministratorPrivilege()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                if (new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator))
                {
                    return true;
                }
            }

            CheckerProgress = ReportInternalFailureOccurred("Installation needs administrator privilege: run the installer as administrator.");
            return false;
        }
    }
}
