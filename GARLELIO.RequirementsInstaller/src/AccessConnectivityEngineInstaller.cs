/*
 * Installs the Access Connectivity Engine requirement through three steps that share state on the
 * Installer base. Check returns the resolved checker service's result. DownloadAsync saves the
 * setup archive into WorkingDirectory and records its path in DownloadedFiles. InstallAsync unzips
 * the first recorded archive and runs each extracted file through the installer service, so
 * downloading must come before installing. Each step routes service progress into CheckerProgress
 * and on to ProgressChangedCommand, and the latest raw message is appended to failure reports.
 * SaveInstallerLogsAsync stores the checker's history together with this installer's own.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Core.Contract.RequirementsChecker;
using Core.Contract.RequirementsChecker.Operations;
using Core.Service;
using Core.Contract.DependencyInjection;
using Core.Contract.Data;
using System.Diagnostics;
using System.Threading;
using System.IO;

namespace GARLELIO.RequirementsInstaller
{
    public class AccessConnectivityEngineInstaller : Installer
    {
        public AccessConnectivityEngineInstaller() : base()
        {
            Name = "Access Connectivity Engine Installer";
        }

        /// <summary>
        /// Set by Check and null until Check runs, which is why SaveInstallerLogsAsync reads its
        /// History with a null-conditional.
        /// </summary>
        protected IAccessConnectivityCheckerService AccessConnectivityCheckerService { get; set; }

        /// <summary>
        /// Checks whether the component needs to be installed or not.
        /// </summary>
        /// <returns>Returns true if Access Connectivity Engine gets pass the check</returns>
        public override bool Check()
        {
            AccessConnectivityCheckerService = DependencyInjectionService.Resolve<IAccessConnectivityCheckerService>();

            // The handler copies each checker update into CheckerProgress and forwards it to this
            // installer's ProgressChangedCommand when one is set.
            AccessConnectivityCheckerService.ProgressChangedCommand = new Prism.Commands.DelegateCommand<OperationProgress>((progress) =>
            {
                CheckerProgress = progress;
                ProgressChangedCommand?.Execute(progress);
            });

            // The checker's boolean is returned unchanged.
            return AccessConnectivityCheckerService.Check();
        }

        /// <summary>
        /// Downloads the requirement
        /// </summary>
        /// <param name="downloadLink">Download link from the configuration file (Use default values if it's empty)</param>
        /// <returns>Returns true if the requirement setup file gets downloaded successfully</returns>
        public async override Task<bool> DownloadAsync(string downloadLink, System.Threading.CancellationToken token)
        {
            // The base download runs first; everything below reads RequirementDownloadLink rather
            // than the downloadLink argument.
            await base.DownloadAsync(downloadLink, token);

            var result = false;
            try
            {
                CheckerProgress = ReportStarted(2, $"Start downloading '{RequirementDownloadLink}'");

                var workingDirectory = WorkingDirectory;
                var finalPath = Path.Combine(workingDirectory, Path.GetFileName(RequirementDownloadLink));
                var input = new DownloadFileInput { DownloadLink = RequirementDownloadLink, DownloadedFilePath = finalPath };

                // Assigning the command replaces any handler set earlier on the shared download
                // service, so this download's progress is logged under DownloadFileService and
                // mirrored into CheckerProgress.
                DownloadFileService.ProgressChangedCommand = new Prism.Commands.DelegateCommand<OperationProgress>((progress) =>
                {
                    LogServiceHistory("DownloadFileService", progress);
                    CheckerProgress = progress;
                    ProgressChangedCommand?.Execute(progress);
                });

                CheckerProgress = ReportProgress($"Downloading {RequirementDownloadLink}");
                var DownloadFileResult = await DownloadFileService.DownloadAsync(input, token);
                // Success is judged by the result's Progress.Completed flag, not by the absence of
                // an exception.
                if (DownloadFileResult.Progress.Completed)
                {
                    CheckerProgress = ReportCompleted("Setup File Downloaded successfully.");

                    // InstallAsync takes the first entry of DownloadedFiles, so this path is the
                    // archive that gets unzipped.
                    DownloadedFiles.Add(DownloadFileResult.DownloadedFilePath);

                    result = true;
                }
                else
                {
                    // CheckerProgress here holds the last update the download service reported
                    // through the handler; if its raw message contains the internet-connection log
                    // text, a fixed user-facing message replaces it.
                    var errorRawMessage = CheckerProgress.RawMessage.Contains(Core.Contract.RequirementsChecker.CheckerLogs.InternetConnection)
                        ? "Could not complete installation, no internet connection available."
                        : CheckerProgress.RawMessage;
                    // result stays false on this path.
                    CheckerProgress = ReportInternalFailureOccurred(errorRawMessage ?? string.Empty);
                }
            }
            catch (Exception exc)
            {
                // Any exception in the try block becomes a reported failure and a false result
                // instead of propagating.
                CheckerProgress = ReportException(exc, message: $"Access connectivity Engine downloading failed. {CheckerProgress.RawMessage}");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Installs the component received from the downloading, and if it requires user inputs, then use the prepared user input via the SetupUserInputs method before calling this method.
        /// </summary>
        /// <returns>Returns true if Access Connectivity Engine installation is finished successfully.</returns>
        public async override Task<bool> InstallAsync(CancellationToken token)
        {
            // Base install work runs before the privilege check, so it happens even when this
            // method then returns false.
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

                // Only the first downloaded file is used; a null or empty list yields null and
                // falls to the not-found branch.
                var sourceFile = DownloadedFiles?.FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(sourceFile) && FileService.Exists(sourceFile))
                {
                    //Unzip
                    CheckerProgress = ReportProgress("Unzipping file");

                    ZipService.ProgressChangedCommand = new Prism.Commands.DelegateCommand<OperationProgress>((progress) =>
                    {
                        LogServiceHistory("ZipService", progress);
                        CheckerProgress = progress;
                        ProgressChangedCommand?.Execute(progress);
                    });

                    // Extraction goes into the same WorkingDirectory the archive was downloaded
                    // to, with DownloadedSetupFilePassword for protected archives.
                    var unzipInput = new UnzipInput
                    {
                        SourceFilePath = sourceFile,
                        DestinationDirectory = WorkingDirectory,
                        Password = DownloadedSetupFilePassword
                    };

                    var UnzipResult = await ZipService.UnZipAsync(unzipInput, token);
                    if (UnzipResult.Progress.Completed)
                    {
                        CheckerProgress = ReportProgress("Installing setup");
                        
                        // If extraction reports completion but lists no files, the loop body never
                        // runs and result stays false.
                        foreach (var unzippedFile in UnzipResult.UnzippedFiles)
                        {
                            //Install
                            InstallerService.ProgressChangedCommand = new Prism.Commands.DelegateCommand<OperationProgress>((progress) =>
                            {
                                LogServiceHistory("InstallerService", progress);
                                CheckerProgress = progress;
                                ProgressChangedCommand?.Execute(progress);
                            });
                            
                            // Each extracted file gets its own process start settings from the
                            // Access engine variant of SetupInstallerProcessStartInfo.
                            var input = new SetupInstallerInput
                            {
                                Category = "Access Connectivity Engine Installer",
                                FilePath = unzippedFile,
                                ProcessStartInfo = SetupInstallerProcessStartInfo.GetAccessDatabaseEngineInstallerProcessStartInfo(unzippedFile)
                            };

                            var setupInstallerResult = await InstallerService.InstallAsync(input, token);
                            // result is set true after each successful install and false on a
                            // failure, so it ends true only when every extracted file installs.
                            if (setupInstallerResult.Progress.Completed)
                            {
                                CheckerProgress = ReportCompleted("Setup File installed successfully.");
                                result = true;
                            }
                            else
                            {
                                CheckerProgress = ReportInternalFailureOccurred($"Installation failed, could not install setup file. {CheckerProgress.RawMessage}");
                                result = false;
                                // The first failing file stops the loop; the remaining extracted
                                // files are not installed and the method returns false.
                                break;
                            }
                        }
                    }
                    else
                    {
                        // An unzip failure reports its message and leaves result false.
                        CheckerProgress = ReportInternalFailureOccurred($"Installation failed, could not unzip the downloaded setup file. {CheckerProgress.RawMessage}");
                    }
                }
                else
                {
                    // Reached when nothing was downloaded or the recorded path no longer exists.
                    CheckerProgress = ReportInternalFailureOccurred($"Installation failed due to setup file path not found. {CheckerProgress.RawMessage}");
                }
            }
            catch (Exception exc)
            {
                CheckerProgress = ReportException(exc, message: $"Access connectivity Engine installation failed. {CheckerProgress.RawMessage}");
                result = false;
            }

            return result;
        }

        public async override Task SaveInstallerLogsAsync()
        {
            await base.SaveInstallerLogsAsync();

            // Passes the checker history, which is null if Check never ran, together with this
            // installer's own History.
            await SaveInstallerLogsAsync("AccessConnectivityEngineInstaller", AccessConnectivityCheckerService?.History, History);
        }
    }
}
