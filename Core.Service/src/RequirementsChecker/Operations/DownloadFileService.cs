/*
 * Downloads a file from a web link to a local path and reports each step through the shared
 * OperationBase reporting helpers, so each report lands in History and is passed to
 * ProgressChangedCommand when one is set. The order is: clear History, report the start, validate
 * the input, check internet availability, then download with a WebClient whose progress and
 * completion events overwrite result.Progress. Invalid input, a missing connection, cancellation
 * and exceptions thrown inside the try block are all returned in the result rather than thrown.
 */
using Core.Contract.RequirementsChecker.Operations;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Service.RequirementsChecker.Operations
{
    public class DownloadFileService : OperationBase, IDownloadFileService
    {
        public virtual async Task<DownloadFileResult> DownloadAsync(DownloadFileInput input, CancellationToken token)
        {
            // History is shared by every call on this instance, so clearing it first leaves only
            // this download's entries.
            History.Clear();
            DownloadFileResult result = new DownloadFileResult(input,
                ReportStarted(1, "Checking internet connection..."));
            var inputValidationResult = EnsureInputBeValid(input, new DownloadFileInputValidator());
            if (inputValidationResult.IsValid)
            {
                result.Input = input;
                try
                {
                    if (await EnvironmentService.IsInternetAvailableAsync())
                    {
                        using (WebClient wc = new WebClient())
                        using (var _ = token.Register(wc.CancelAsync))
                        {
                            wc.DownloadFileCompleted += (s, e) =>
                                result.Progress = ReportCompleted($"Download completed successfully into {input.DownloadedFilePath}.");

                            wc.DownloadProgressChanged += (s, e) =>
                                result.Progress = ReportProgress(100, e.ProgressPercentage, "Downloading file...");

                            await wc.DownloadFileTaskAsync(new Uri(input.DownloadLink), input.DownloadedFilePath);
                        }
                        // When the token was not signalled, the progress last written by the event
                        // handlers stands.
                        result.Progress = token.IsCancellationRequested ? ReportCancellationRequested() : result.Progress;
                    }
                    else
                    {
                        result.Progress = ReportInternalFailureOccurred("Could Complete operation, Internet connection is not available.");
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    // An aborted download surfaces here as an exception, so the token decides
                    // whether it is reported as a cancellation or as a failure.
                    result.Progress = token.IsCancellationRequested ? ReportCancellationRequested() : ReportException(ex);
                }
            }
            else
            {
                result.Progress = ReportInvalidInput(inputValidationResult);
            }
            return result;
        }
    }
}
