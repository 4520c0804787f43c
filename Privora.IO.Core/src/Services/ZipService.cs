/*
 * Wraps SharpZipLib to list, extract and create zip archives with progress callbacks. Extraction
 * and compression copy each entry through one 4096-byte buffer per call and record bytes done per
 * entry name. They report the running total against the size of all included entries, with the
 * handler called at one-second intervals. Extraction refuses any entry whose resolved path lies
 * outside the target folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privora.IO.Contract.Interfaces.Zip;
using ICSharpCode.SharpZipLib.Zip;

namespace Privora.IO.Core.Services
{
    public class ZipService : IZipService
    {
        /// <summary>
        /// Passed to every StreamUtils.Copy as the interval between progress callbacks.
        /// </summary>
        private readonly TimeSpan _updateProgressHandlerInterval;
        private const int BufferSize = 4096;

        public ZipService()
        {
            _updateProgressHandlerInterval = TimeSpan.FromSeconds(1);
        }

        /// <summary>
        /// Extracts file entries, or only those matched by filteredFileNames when a filter is
        /// given. Returns their paths, built as extractedFolder + "/" + entry name, in archive
        /// order.
        /// </summary>
        public IList<string> ExtractZipFile(string zipFilePath, string extractedFolder, IList<string> filteredFileNames = null, Action<ZipProgressEventArgs> progressHandler = null)
        {
            List<string> files = new List<string>();
            using (ZipFile zipFile = new ZipFile(zipFilePath) { IsStreamOwner = true })
            {
                List<ZipEntry> entries = zipFile.Cast<ZipEntry>().ToList();
                // The progress total counts only entries whose name exactly equals a listed name,
                // or all entries when there is no filter.
                long totalLength = entries.Where(z => filteredFileNames == null || filteredFileNames.Contains(z.Name)).Sum(z => z.Size);
                Dictionary<string, long> processedPerFile = new Dictionary<string, long>();
                byte[] buffer = new byte[BufferSize];
                foreach (ZipEntry entry in entries)
                {
                    if (!entry.IsFile)
                    {
                        continue;
                    }

                    // An entry is extracted when its name ends with any listed name, so stops.csv
                    // also picks up data/stops.csv.
                    if (filteredFileNames != null && !filteredFileNames.Any(entry.Name.EndsWith))
                    {
                        continue;
                    }

                    string entryFileName = entry.Name;
                    string fullZipToPath = Path.Combine(extractedFolder, entryFileName);
                    // Stops entry names such as ../x that would write outside the folder. The
                    // whole extraction ends with an InvalidDataException, and files already
                    // written stay in place.
                    if (!IsInsideFolder(extractedFolder, fullZipToPath))
                    {
                        throw new InvalidDataException("Zip entry '" + entryFileName + "' resolves outside the extraction folder.");
                    }

                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    // Creates any subfolders the entry path needs before the file is written.
                    if (directoryName.Length > 0)
                    {
                        Directory.CreateDirectory(directoryName);
                    }

                    using (Stream zipStream = zipFile.GetInputStream(entry))
                    {
                        using (FileStream streamWriter = File.Create(fullZipToPath))
                        {
                            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zipStream, streamWriter, buffer, (sender, args) =>
                            {
                                // Counts are keyed by entry name, so repeated callbacks for one
                                // entry replace its count. The sum therefore stays the total
                                // across entries.
                                processedPerFile[args.Name] = args.Processed;
                                long processed = processedPerFile.Sum(s => s.Value);
                                progressHandler?.Invoke(new ZipProgressEventArgs(args.Name, processed, totalLength));
                            }, _updateProgressHandlerInterval, this, entryFileName);
                            files.Add(extractedFolder + "/" + entry.Name);
                        }
                    }
                }
            }

            return files;
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // An empty folder means the current directory. A trailing separator is forced so a
            // sibling such as out2 does not pass as inside out.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFull += Path.DirectorySeparatorChar;
            }

            string full = Path.GetFullPath(path);
            // The prefix comparison ignores case.
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        public IList<string> GetZipContents(string zipFilePath)
        {
            using (ZipFile zipFile = new ZipFile(zipFilePath) { IsStreamOwner = true })
            {
                // Lists every entry name, directories included, without extracting anything.
                return zipFile.Cast<ZipEntry>().Select(z => z.Name).ToList();
            }
        }

        /// <summary>
        /// Adds each file as a top-level entry named by its file name only, using Zip64 and the
        /// given compression level. The progress total is the sum of the files' on-disk sizes.
        /// </summary>
        public void Compress(IEnumerable<string> files, string zipFilePath, int compressionLevel = 5, Action<ZipProgressEventArgs> progressHandler = null)
        {
            using (ZipOutputStream zipOutputStream = new ZipOutputStream(File.Create(zipFilePath)) { IsStreamOwner = true, UseZip64 = UseZip64.On })
            {
                zipOutputStream.SetLevel(compressionLevel);
                List<FileInfo> filesList = files.Select(f => new FileInfo(f)).ToList();
                long totalLength = filesList.Sum(z => z.Length);
                Dictionary<string, long> processedPerFile = new Dictionary<string, long>();
                byte[] buffer = new byte[BufferSize];
                foreach (FileInfo fileInfo in filesList)
                {
                    string entryName = ZipEntry.CleanName(fileInfo.Name);
                    ZipEntry newEntry = new ZipEntry(entryName) { DateTime = fileInfo.LastWriteTime, Size = fileInfo.Length };
                    zipOutputStream.PutNextEntry(newEntry);
                    using (FileStream fileStream = File.OpenRead(fileInfo.FullName))
                    {
                        ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(fileStream, zipOutputStream, buffer, (sender, args) =>
                        {
                            processedPerFile[args.Name] = args.Processed;
                            long processed = processedPerFile.Sum(s => s.Value);
                            progressHandler?.Invoke(new ZipProgressEventArgs(args.Name, processed, totalLength));
                        }, _updateProgressHandlerInterval, this, entryName);
                    }

                    // Closes the entry after its data is written, so the next PutNextEntry starts
                    // a new one.
                    zipOutputStream.CloseEntry();
                }
            }
        }
    }
}
