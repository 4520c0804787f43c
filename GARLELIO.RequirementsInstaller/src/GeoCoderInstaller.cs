/*
 * Installs the GeoCoder database requirement. Check returns the resolved GeoCoder checker's
 * result, and DownloadAsync saves the file from RequirementDownloadLink into WorkingDirectory and
 * records it in DownloadedFiles. Unlike the archive-based installers, InstallAsync runs no setup
 * program. It moves the first downloaded file into a GeoCoder folder under the current directory
 * and writes that location into a text file in the common application data folder. Service
 * progress is mirrored into CheckerProgress and forwarded to ProgressChangedCommand.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core.Contract.Data;
using Core.Contract.RequirementsChecker;
using Core.Contract.RequirementsChecker.Operations;
using Core.Service;
using Core.Contract.DependencyInjection;
using System.Threading;

namespace GARLELIO.RequirementsInstaller
{
    public class GeoCoderInstaller : Installer
    {
        public GeoCoderInstaller() : base()
        {
            Name = "GeoCoder Engine Installer";
        }

        /// <summary>
        /// Null until Check runs; SaveInstallerLogsAsync guards for that.
        /// </summary>
        protected IGeoCoderCheckerService GeoCoderCheckerService { get; set; }

        /// <summary>
        /// Checks whether the component needs to be installed or not.
        /// </summary>
        /// <returns>Returns true if GeoCoder Engine passes the check</returns>
        public override bool Check()
        {
            GeoCoderCheckerService = DependencyInjectionService.Resolve<IGeoCoderCheckerService>();

            // Checker updates are copied into CheckerProgress and forwarded to
            // ProgressChangedCommand when one is set.
            GeoCoderCheckerService.ProgressChangedCommand = new Prism.Commands.DelegateCommand<OperationProgress>((progress) =>
            {
                CheckerProgress = progress;
                ProgressChangedCommand?.Execute(progress);
            });

            return GeoCoderCheckerService.Check();
        }

        /// <summary>
        /// Downloads the requirement
        /// </summary>
        /// <param name="downloadLink">Download link from the configuration file (Use default values if it's empty)</param>
        /// <returns>Returns true if the requirement setup file gets downloaded successfully</returns>
        public async override Task<bool> DownloadAsync(string downloadLink, System.Threading.CancellationToken token)
        {
            // The base download runs first; the code below reads RequirementDownloadLink rather
            // than the downloadLink argument.
            await base.DownloadAsync(downloadLink, token);

            var result = false;
            try
            {
                CheckerProgress = ReportStarted(2, $"Start downloading '{RequirementDownloadLink}'");

                var workingDirectory = WorkingDirectory;
                var finalPath = Path.Combine(workingDirectory, Path.GetFileName(RequirementDownloadLink));
                var input = new DownloadFileInput { DownloadLink = RequirementDownloadLink, DownloadedFilePath = finalPath };

                // Assigning the command replaces any earlier handler on the shared download
                // service, so this download's updates are logged and mirrored.
                DownloadFileService.ProgressChangedCommand = new Prism.Commands.DelegateCommand<OperationProgress>((progress) =>
                {
                    LogServiceHistory("DownloadFileService", progress);
                    CheckerProgress = progress;
                    ProgressChangedCommand?.Execute(progress);
                });

                CheckerProgress = ReportProgress($"Downloading {RequirementDownloadLink}");
                var DownloadFileResult = await DownloadFileService.DownloadAsync(input, token);
                if (DownloadFileResult.Progress.Completed)
                {
                    CheckerProgress = ReportCompleted("Setup File Downloaded successfully.");

                    // InstallAsync moves the first recorded path, so this entry becomes the
                    // installed database file.
                    DownloadedFiles.Add(DownloadFileResult.DownloadedFilePath);

                    result = true;
                }
                else
                {
                    // A last message containing the internet-connection log text is replaced by a
                    // fixed user-facing message; result stays false.
                    var errorRawMessage = CheckerProgress.RawMessage.Contains(Core.Contract.RequirementsChecker.CheckerLogs.InternetConnection)
                        ? "Could not complete installation, no internet connection available."
                        : CheckerProgress.RawMessage;
                    CheckerProgress = ReportInternalFailureOccurred(errorRawMessage ?? string.Empty);
                }
            }
            catch (Exception exc)
            {
                CheckerProgress = ReportException(exc, message: $"GeoCoder Engine downloading failed. {CheckerProgress.RawMessage}");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Installs the component received from the downloading, and if it requires user inputs, then use the prepared user input via the SetupUserInputs method before calling this method.
        /// </summary>
        /// <returns>Returns true if GeoCoder Engine installation is finished successfully.</returns>
        public async override Task<bool> InstallAsync(CancellationToken token)
        {
            await base.InstallAsync(token);

            var result = false;
            // Without administrator rights the method returns false before reporting any progress
            // of its own.
            if (!DoesUserHaveAdministratorPrivilege())
            {
                return result;
            }

            try
            {
                CheckerProgress = ReportStarted(3, "Start installing...");

                // Only the first downloaded file is used; a null or empty list falls to the
                // not-found branch.
                var downloadedFilePath = DownloadedFiles?.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(downloadedFilePath) && FileService.Exists(downloadedFilePath))
                {
                    //Verify it by getting GeoCoder engine configuration file path
                    var _ = DependencyInjectionService.Resolve<IGeneralConfigurationService>();
                    var geoCoderSetupFileName = Path.GetFileName(RequirementsInstallersConfiguration.GeoCoder);
                    // The target folder sits under the current directory reported by
                    // EnvironmentService, e.g. C:\App gives C:\App\GeoCoder, and is created if
                    // absent.
                    var geoCoderEngineDirectory = Path.Combine(EnvironmentService.GetCurrentDirectory(), "GeoCoder");
                    if (!DirectoryService.Exists(geoCoderEngineDirectory))
                    {
                        DirectoryService.CreateDirectory(geoCoderEngineDirectory);
                    }

                    // A previous database at the fixed target name is deleted, so the move below
                    // writes to a free path.
                    var geoCoderSetupExistingFilePath = Path.Combine(geoCoderEngineDirectory, "OSCodePoint.sqlite");
                    if (FileService.Exists(geoCoderSetupExistingFilePath))
                    {
                        FileService.Delete(geoCoderSetupExistingFilePath);
                    }

                    //write file path
                    var geoCoderEngineConfigurationPath = Path.Combine(EnvironmentService.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Spitfire", "GeocoderDatabaseFilePath.txt");
                    // The text file gets the target database path before the move runs, so it
                    // already names that path if the move then throws.
                    FileService.WriteAllText(geoCoderEngineConfigurationPath, geoCoderSetupExistingFilePath);

                    // Moving the download to the fixed name completes the install; no unzip or
                    // setup program is involved.
                    FileService.Move(downloadedFilePath, geoCoderSetupExistingFilePath);

                    CheckerProgress = ReportCompleted("Setup File installed successfully.");
                    result = true;
                }
                else
                {
                    // Reached when nothing was downloaded or the recorded file no longer exists.
                    CheckerProgress = ReportInternalFailureOccurred($"Installation failed due to setup file path not found. {CheckerProgress.RawMessage}");
                }
            }
            catch (Exception exc)
            {
                // Any exception, including from the delete, write or move, becomes a reported
                // failure and false.
                CheckerProgress = ReportException(exc, message: $"GeoCoder Engine installation failed. {CheckerProgress.RawMessage}");
                result = false;
            }

            return result;
        }

        public async override Task SaveInstallerLogsAsync()
        {
            await base.SaveInstallerLogsAsync();

            // Passes the checker history, null if Check never ran, together with this installer's
            // own History.
            await SaveInstallerLogsAsync("GeoCoderInstaller", GeoCoderCheckerService?.History, History);
        }
    }
}
