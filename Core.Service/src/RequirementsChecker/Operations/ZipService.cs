/*
 * Unzips an archive into a folder, and zips a folder's matching files into an archive. Progress is
 * reported through the inherited Report methods, and History is cleared at the start of each call.
 * Each operation validates its input, reports a start with its item count, makes progress reports
 * step by step, and ends as completed, cancelled, failed or exception. UnZipAsync reads the
 * archive twice, once to count entries and once to extract them, and stops at an entry whose name
 * resolves outside the destination. Exceptions are caught and turned into the result's progress,
 * reported as cancelled if the token was cancelled.
 */
using FluentValidation.Results;
using ICSharpCode.SharpZipLib.Zip;
using Core.Contract.RequirementsChecker.Operations;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Core.Common.Exceptions;
using Core.Common.Helpers;

namespace Core.Service.RequirementsChecker.Operations
{
    public class ZipService : OperationBase, IZipService
    {  
        /// <summary>
        /// Returns whether the entry would land inside the folder. Example: folder "C:\out" and
        /// entry "..\x.txt" give base "C:\out\" and target "C:\x.txt", so the result is false. The
        /// trailing separator stops "C:\out2\x" from passing for "C:\out". An empty folder means
        /// the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string directory, string entryName)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            var targetPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        public virtual async Task<UnzipResult> UnZipAsync(UnzipInput input, CancellationToken token)
        {
            History.Clear();

            // A start with a count of 1 is reported before validation; the real count replaces it
            // once the entries are counted.
            var result = new UnzipResult(input, ReportStarted(1, "Start unzipping...")); 

            ValidationResult validationResult = EnsureInputBeValid(input, new UnzipInputValidator());
            if (!validationResult.IsValid)
            { 
                result.Progress =  ReportInvalidInput(validationResult);
                return result;
            }

            try
            {
                int totalCount = 0;
                // Skipping an encrypted entry whose sizes follow its data means reading it, which
                // takes the password.
                using (var reader = new ZipInputStream(FileService.OpenRead(input.SourceFilePath), 4096) { Password = input.Password })
                {
                    while (reader.GetNextEntry() != null)
                    {
                        totalCount++;
                    }
                }

                // The count covers every entry, folder entries included, although folders get no
                // progress reports of their own.
                result = new UnzipResult(input,
                        ReportStarted(totalCount, "Preparing files for decompressing into \'" + input.DestinationDirectory + "\'"));

                using (var zipInputStream = new ZipInputStream(FileService.OpenRead(input.SourceFilePath), 4096))
                {
                    zipInputStream.Password = input.Password;

                    ZipEntry theEntry;
                    while ((theEntry = zipInputStream.GetNextEntry()) != null)
                    {
                        // Cancellation is checked before each entry. A cancel during a write makes
                        // WriteAsync throw, and the catch below reports it as cancelled.
                        if (token.IsCancellationRequested)
                        { 
                            result.Progress =  ReportCancellationRequested();
                            break;
                        }

                        if (string.IsNullOrWhiteSpace(theEntry.Name))
                        {
                            result.Progress =
                                ReportInternalFailureOccurred("Entry name is not provided.");
                            // break stops the whole extraction at the first bad entry; files
                            // already written stay on disk, and the Failed state is kept after the
                            // loop.
                            break;
                        }

                        if (!IsInsideDirectory(input.DestinationDirectory, theEntry.Name))
                        {
                            result.Progress =
                                ReportInternalFailureOccurred("Entry \'" + theEntry.Name + "\' points outside of the destination directory.");
                            break;
                        }

                        // For an entry named "docs/a.txt", fullPath is "docs", so destination\docs
                        // is made before the file is written there.
                        var fullPath = Path.GetDirectoryName(theEntry.Name);
                        var fileName = Path.GetFileName(theEntry.Name);
                        if (!string.IsNullOrWhiteSpace(fullPath))
                        {
                            DirectoryService.CreateDirectory(Path.Combine(input.DestinationDirectory, fullPath));
                        }

                        // A folder entry has nothing to write once its folder is made.
                        if (theEntry.IsDirectory)
                        {
                            continue;
                        }

                        // Each file gets two progress reports before writing and one after.
                        result.Progress = ReportProgress("Fetching \'" + fileName + "\'");
                  
                        result.Progress = ReportProgress("Unzipping \'" + fileName + "\'");

                        using (FileStream streamWriter = FileService.Create(Path.Combine(input.DestinationDirectory, theEntry.Name)))
                        {
                            int size;
                            var data = new byte[2048];
                            do
                            {
                                // Read returns 0 at the end of the entry's data. The last pass
                                // writes 0 bytes and then ends the loop.
                                size = zipInputStream.Read(data, 0, data.Length);
                                await streamWriter.WriteAsync(data, 0, size, token);
                            }
                            while (size > 0);

                            result.UnzippedFiles.Add(Path.Combine(input.DestinationDirectory, theEntry.Name));
                            result.Progress = ReportProgress("\'" + fileName + "\' unzipped.");
                        }
                    }
                }

                // Cancellation after the last entry still reports cancelled; a cancelled or failed
                // progress set inside the loop is kept as it is.
                result.Progress = token.IsCancellationRequested
                                      ? ReportCancellationRequested()
                                      : result.Progress.State != OperationState.Cancelled && result.Progress.State != OperationState.Failed
                                            ? ReportCompleted("Unzipping completed.")
                                            : result.Progress;
                // The result is returned here when no exception occurs; the return after the catch
                // covers the exception path.
                return result;
            }
            catch (Exception ex)
            {
                // An exception raised because of cancellation is reported as cancelled, not as an
                // exception.
                result.Progress = token.IsCancellationRequested ? ReportCancellationRequested() : ReportException(ex);
            }

            return result;
        }

        public virtual async Task<ZipResult> ZipAsync(ZipInput input, CancellationToken token)
        {
            History.Clear();

            var result = new ZipResult(input, ReportStarted(1, "Start zipping..."));

            ValidationResult validationResult = EnsureInputBeValid(input, new ZipInputValidator());
            if (!validationResult.IsValid)
            {
                result.Progress = ReportInvalidInput(validationResult);
                return result;
            }

            try
            {
                // The file count sets the start total, so every zipped file gets one progress
                // report.
                var filesToZip = DirectoryService.GetFiles(input.SourceDirectory, input.SearchPattern, input.SearchOption);

                result = new ZipResult(input,
                        ReportStarted(filesToZip.Length, "Preparing files for compressing into \'" + input.ZipFilePath + "\'"));

                using (var output = new ZipOutputStream(FileService.OpenWrite(input.ZipFilePath), 4096))
                {
                    output.Password = input.Password;
                    // Level 7 is on SharpZipLib's 0 (store) to 9 (best) deflate scale.
                    output.SetLevel(7);
                    var buffer = new byte[4096];

                    foreach (var file in filesToZip)
                    {
                        if (token.IsCancellationRequested)
                        {
                            result.Progress = ReportCancellationRequested();
                            break;
                        }

                        // The entry name keeps the source folder's own name as its first part,
                        // from its last directory separator on; for "C:\data\run" and
                        // "C:\data\run\a.txt" the name is "\run\a.txt".
                        var shortName = file.Substring(file.IndexOf(input.SourceDirectory.Substring(input.SourceDirectory.LastIndexOf(Path.DirectorySeparatorChar)), StringComparison.Ordinal));
                        // Entries are stamped with the time of zipping, not each file's own
                        // modified time.
                        var ze = new ZipEntry(shortName) { DateTime = DateTime.Now };
                        output.PutNextEntry(ze);
                        result.Progress = ReportProgress("Zipping \'" + shortName + "\'");

                        // FileShare.ReadWrite lets a file be read even while another process has
                        // it open for writing.
                        using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            int sourceBytes;
                            do
                            {
                                sourceBytes = await fileStream.ReadAsync(buffer, 0, buffer.Length, token);
                                // Each chunk is written as soon as it is read; the final pass
                                // writes 0 bytes.
                                await output.WriteAsync(buffer, 0, sourceBytes, token);
                            }
                            while (sourceBytes > 0);
                        }

                        result.ZippedFiles.Add(file);
                    }

                    // Finish writes the archive's central directory. It also runs after a cancel
                    // break, so the entries added so far form a complete archive.
                    output.Finish();
                }

                // Only a Cancelled state set in the loop is kept, because nothing inside this loop
                // sets Failed.
                result.Progress = token.IsCancellationRequested
                                      ? ReportCancellationRequested()
                                      : result.Progress.State != OperationState.Cancelled
                                            ? ReportCompleted("Zipping completed.")
                                            : result.Progress;

                return result;
            }
            catch (Exception ex)
            {
                result.Progress = token.IsCancellationRequested ? ReportCancellationRequested() : ReportException(ex);
            }

            return result;
        }
    }
}
