/*
 * Installs the .NET requirement through the Installer base. Check returns the resolved .NET
 * checker's result. DownloadAsync hands off to the overridable DownloadNet40Async, which saves the
 * setup archive in WorkingDirectory and appends it to DownloadedFiles. InstallAsync unzips every
 * recorded archive and runs each extracted file through the installer service, so downloading must
 * precede installing. Service progress is mirrored into CheckerProgress and forwarded to
 * ProgressChangedCommand, and the latest raw message is appended to failure reports.
 */
using Core.Service;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Contract.DependencyInjection;
using Core.Contract.RequirementsChecker;
using Core.Contract.RequirementsChecker.Operations;

namespace GARLELIO.RequirementsInstaller
{
    public class DotNetInstaller : Installer
    {
        public DotNetInstaller() : base()
        {
            Name = ".Net Installer";
        }

        /// <summary>
        /// Null until Check runs; SaveInstallerLogsAsync guards for that with a null-conditional.
        /// </summary>
        protected IDotNetCheckerService DotNetCheckerService { get; set; }

        /// <summary>
        /// Checks whether the component needs to be installed or not.
        /// </summary>
        /// <returns>Returns true if .Net passes the check</returns>
        public override bool Check()
        {
            DotNetCheckerService = DependencyInjectionService.Resolve<IDotNetCheckerService>();

            // Checker progress is copied into CheckerProgress and forwarded to
            // ProgressChangedCommand when one is set.
            DotNetCheckerService.ProgressChangedCommand = new Prism.Commands.DelegateCommand<OperationProgress>((progress) =>
            {
                CheckerProgress = progress;
                ProgressChangedCommand?.Execute(progress);
            });

            return DotNetCheckerService.Check();
        }

        /// <summary>
        /// Downloads the requirement
        /// </summary>
        /// <param name="downloadLink">Download link from the configuration file (Use default values if it's empty)</param>
        /// <returns>Returns true if the requirement setup file gets downloaded successfully</returns>
        public async override Task<bool> DownloadAsync(string downloadLink, CancellationToken token)
        {
            // The base download runs before the download step itself.
            await base.DownloadAsync(downloadLink, token);

            // The download step is virtual so a derived installer can replace it; this class
            // passes the same link and token through.
            return await DownloadNet40Async(downloadLink, token);
        }

        /// <summary>
        /// Installs the component received from the downloading, and if it requires user inputs, then use the prepared user input via the SetupUserInputs method before calling this method.
        /// </summary>
        /// <returns>Returns true if .Net installation is finished successfully.</returns>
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

                // Every recorded path must be non-blank and exist before anything is unzipped. An
                // empty list passes this test, skips the loop and returns false with no failure
                // reported.
                if (DownloadedFiles != null && DownloadedFiles.All((x) => !string.IsNullOrWhiteSpace(x) && FileService.Exists(x)))
                {
                    // Archives are handled in list order, and each one's extracted files are
                    // installed before the next archive is unzipped.
                    foreach (var downloadedFile in DownloadedFiles)
                    {
                        //Unzip
                        ZipService.ProgressChangedCommand = new Prism.Commands.DelegateCommand<OperationProgress>((progress) =>
                        {
                            LogServiceHistory("ZipService", progress);
                            CheckerProgress = progress;
                            ProgressChangedCommand?.Execute(progress);
                        });

                        // Extraction goes into WorkingDirectory, with DownloadedSetupFilePassword
                        // for protected archives.
                        var unzipInput = new UnzipInput
                        {
                            SourceFilePath = downloadedFile,
                            DestinationDirectory = WorkingDirectory,
                            Password = DownloadedSetupFilePassword
                        };

                        var UnzipResult = await ZipService.UnZipAsync(unzipInput, token);
                        if (UnzipResult.Progress.Completed)
                        {
                            // If an archive yields no files, nothing is installed for it and
                            // result is left as it was.
                            foreach (var unzippedFile in UnzipResult.UnzippedFiles)
                            {
                                //Install
                                InstallerService.ProgressChangedCommand = new Prism.Commands.DelegateCommand<OperationProgress>((progress) =>
                                {
                                    LogServiceHistory("InstallerService", progress);
                                    CheckerProgress = progress;
                                    ProgressChangedCommand?.Execute(progress);
                                });

                                var input = new SetupInstallerInput
                                {
                                    Category = ".Net Installer",
                                    FilePath = unzippedFile,
                                    ProcessStartInfo = SetupInstallerProcessStartInfo.GetDotNetInstallerProcessStartInfo(unzippedFile)
                                };

                                var setupInstallerResult = await InstallerService.InstallAsync(input, token);
                                // result is set true on every successful install, so with several
                                // archives it reflects the last outcome reached.
                                if (setupInstallerResult.Progress.Completed)
                                {
                                    CheckerProgress = ReportCompleted("Setup File installed successfully.");
                                    result = true;
                                }
                                else
                                {
                                    CheckerProgress = ReportInternalFailureOccurred($"Installation failed, could not install setup file. {CheckerProgress.RawMessage}");
                                    result = false;
                                    // This break leaves only the inner loop; the outer loop
                                    // continues with the next archive, whose installs can set
                                    // result back to true.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            CheckerProgress = ReportInternalFailureOccurred($"Installation failed, could not unzip the downloaded setup file. {CheckerProgress.RawMessage}");
                            result = false;
                            // An unzip failure stops all further archives and returns false.
                            break;
                        }
                    }
                }
                else
                {
                    // Reached when DownloadedFiles is null or any entry is blank or missing on
                    // disk.
                    CheckerProgress = ReportInternalFailureOccurred($"Installation failed due to setup file/s not found. {CheckerProgress.RawMessage}");
                }
            }
            catch (Exception exc)
            {
                CheckerProgress = ReportException(exc, message: $".Net installation failed. {CheckerProgress.RawMessage}");
                result = false;
            }

            return result;
        }

        public async override Task SaveInstallerLogsAsync()
        {
            await base.SaveInstallerLogsAsync();

            // Passes the checker history, null if Check never ran, together with this installer's
            // own History.
            await SaveInstallerLogsAsync("DotNetInstaller", DotNetCheckerService?.History, History);
        }

        /// <summary>
        /// Downloads from RequirementDownloadLink into WorkingDirectory, records the saved path for
        /// InstallAsync, and turns a no-connection failure into a fixed message.
        /// </summary>
        protected virtual async Task<bool> DownloadNet40Async(string downloadLink, System.Threading.CancellationToken token)
        {
            var result = false;
            try
            {
                CheckerProgress = ReportStarted(2, $"Start downloading '{RequirementDownloadLink}'");

                var workingDirectory = WorkingDirectory;
                var finalPath = System.IO.Path.Combine(workingDirectory, System.IO.Path.GetFileName(RequirementDownloadLink));
                var input = new DownloadFileInput { DownloadLink = RequirementDownloadLink, DownloadedFilePath = finalPath };

                // Assigning the command replaces any earlier handler on the shared download
                // service; updates are logged under DownloadFileService and mirrored into
                // CheckerProgress.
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

                    // InstallAsync unzips every path in this list, not only the latest one.
                    DownloadedFiles.Add(DownloadFileResult.DownloadedFilePath);

                    result = true;
                }
                else
                {
                    // CheckerProgress holds the download service's last update; a message
                    // containing the internet-connection log text is swapped for a fixed one.
                    var errorRawMessage = CheckerProgress.RawMessage.Contains(Core.Contract.RequirementsChecker.CheckerLogs.InternetConnection)
                        ? "Could not complete installation, no internet connection available."
                        : CheckerProgress.RawMessage;
                    CheckerProgress = ReportInternalFailureOccurred(errorRawMessage ?? string.Empty);
                }
            }
            catch (Exception exc)
            {
                // Exceptions become a reported failure and a false result instead of propagating.
                CheckerProgress = ReportException(exc, message: $".Net 3.5 downloading failed. {CheckerProgress.RawMessage}");
                result = false;
            }

            return result;
        }
    }
}
