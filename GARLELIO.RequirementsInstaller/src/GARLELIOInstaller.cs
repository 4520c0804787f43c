/*
 * Downloads and installs the GARLELIO setup on top of the shared installer base. DownloadAsync
 * fetches the package into the working directory and records its path in DownloadedFiles;
 * InstallAsync reads that entry, so it must run afterwards. Installation unzips the first
 * downloaded file with the configured password and runs each extracted setup that matches the OS
 * bitness, elevated. Progress from the download, zip and installer services is forwarded through
 * CheckerProgress and ProgressChangedCommand, and each step reports its failures there instead of
 * throwing.
 */
using Core.Contract.RequirementsChecker.Operations;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GARLELIO.RequirementsInstaller
{
    public class GARLELIOInstaller : Installer
    {
        public async override Task<bool> DownloadAsync(string downloadLink, CancellationToken token)
        {
            await base.DownloadAsync(downloadLink, token);
            var result = false;

            try
            {
                CheckerProgress = ReportStarted(totalProgress: 2, message: $"Start downloading '{RequirementDownloadLink}'");
                // The local file takes the last segment of the link, so a link ending in pkg.zip
                // is saved as pkg.zip in WorkingDirectory.
                var downloadedFilePath = Path.Combine(WorkingDirectory, Path.GetFileName(RequirementDownloadLink));
                var input = new DownloadFileInput() { DownloadLink = RequirementDownloadLink, DownloadedFilePath = downloadedFilePath };
                // Each service progress update is logged, becomes the current progress and is
                // passed on to any listener.
                DownloadFileService.ProgressChangedCommand = new DelegateCommand<OperationProgress>(progress =>
                {
                    LogServiceHistory(nameof(DownloadFileService), progress);
                    CheckerProgress = progress;
                    ProgressChangedCommand?.Execute(progress);
                });

                CheckerProgress = ReportProgress(message: $"Downloading {RequirementDownloadLink}");
                var downloadResult = await DownloadFileService.DownloadAsync(input, token);
                if (downloadResult.Progress.Completed)
                {
                    CheckerProgress = ReportCompleted(message: "Setup File Downloaded successfully.");
                    DownloadedFiles.Add(downloadResult.DownloadedFilePath);
                    result = true;
                }
                else
                {
                    // A failure whose message mentions missing internet is reworded; any other
                    // failure message is kept as it is.
                    var rawMessage = CheckerProgress.RawMessage.Contains("Internet connection is not available") ? "Could not complete installation, no internet connection available." : CheckerProgress.RawMessage;
                    CheckerProgress = ReportInternalFailureOccurred(message: $"{rawMessage}");
                }
            }
            catch (Exception exception)
            {
                // An exception yields false, with the last progress message appended to the
                // report.
                CheckerProgress = ReportException(exception, message: $"GARLELIO installation file downloading failed. {CheckerProgress.RawMessage}");
                result = false;
            }

            return result;
        }

        public async override Task<bool> InstallAsync(CancellationToken token)
        {
            await base.InstallAsync(token);
            var result = false;
            // Without administrator rights the install steps are skipped and false is returned.
            if (DoesUserHaveAdministratorPrivilege())
            {
                try
                {
                    CheckerProgress = ReportStarted(totalProgress: 3, message: "Start installing...");
                    // Only the first downloaded file is used; a missing list, a blank path or an
                    // absent file ends in a failure report.
                    var downloadedSetupFile = DownloadedFiles?.FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(downloadedSetupFile) && FileService.Exists(downloadedSetupFile))
                    {
                        ZipService.ProgressChangedCommand = new DelegateCommand<OperationProgress>(progress =>
                        {
                            CheckerProgress = progress;
                            ProgressChangedCommand?.Execute(progress);
                        });

                        var input = new UnzipInput() { SourceFilePath = downloadedSetupFile, DestinationDirectory = WorkingDirectory, Password = DownloadedSetupFilePassword };
                        var unzipResult = await ZipService.UnZipAsync(input, token);
                        if (unzipResult.Progress.Completed)
                        {
                            // Matches Setup_x64 or Setup_x86 by name without extension, ignoring
                            // case, so SETUP_X64.exe runs on a 64-bit system. If nothing matches,
                            // result stays false; if several match, result is true only when every
                            // one of them installed.
                            foreach (var setupFile in unzipResult.UnzippedFiles.Where(x => string.Equals(Path.GetFileNameWithoutExtension(x), $"Setup_x{(EnvironmentService.Is64BitOperatingSystem() ? "64" : "86")}", StringComparison.CurrentCultureIgnoreCase)))
                            {
                                InstallerService.ProgressChangedCommand = new DelegateCommand<OperationProgress>(progress =>
                                {
                                    LogServiceHistory(nameof(InstallerService), progress);
                                    CheckerProgress = progress;
                                    ProgressChangedCommand?.Execute(progress);
                                });

                                // The runas verb asks Windows to start the setup elevated, and
                                // ErrorDialog shows a system dialog if it cannot start.
                                var input1 = new SetupInstallerInput() { Category = "GARLELIO Installer", FilePath = setupFile, ProcessStartInfo = new ProcessStartInfo() { Verb = "runas", ErrorDialog = true, FileName = setupFile } };
                                var installResult = await InstallerService.InstallAsync(input1, token);
                                if (installResult.Progress.Completed)
                                {
                                    CheckerProgress = ReportCompleted(message: "Setup File installed successfully.");
                                    result = true;
                                }
                                else
                                {
                                    CheckerProgress = ReportInternalFailureOccurred($"Installation failed, could not install setup file. {CheckerProgress.RawMessage}");
                                    result = false;
                                    // The first failed setup stops the loop, so later matches are
                                    // not run.
                                    break;
                                }
                            }
                        }
                        else
                        {
                            CheckerProgress = ReportInternalFailureOccurred(message: $"Installation failed, could not unzip the downloaded setup file. {CheckerProgress.RawMessage}");
                        }
                    }
                    else
                    {
                        CheckerProgress = ReportInternalFailureOccurred(message: $"Installation failed due to setup file path not found. {CheckerProgress.RawMessage}");
                    }
                }
                catch (Exception exception)
                {
                    CheckerProgress = ReportException(exception, message: $"GARLELIO installation failed. {CheckerProgress.RawMessage}");
                    result = false;
                }
            }

            return result;
        }

        public async override Task SaveInstallerLogsAsync()
        {
            await base.SaveInstallerLogsAsync();
            // Saves this installer's history under its own type name, passing an empty list.
            await SaveInstallerLogsAsync(nameof(GARLELIOInstaller), new List<string>(), History);
        }
    }
}
