/*
 * Contract for extracting, listing and creating zip archives; extraction and compression take an
 * optional progress callback, and extraction also takes an optional name filter.
 */
using System;
using System.Collections.Generic;

namespace Privora.IO.Contract.Interfaces.Zip
{
    public interface IZipService
    {
        IList<string> ExtractZipFile(string zipFilePath, string extractedFolder, IList<string> filteredFileNames = null,
            Action<ZipProgressEventArgs> progressHandler = null);

        IList<string> GetZipContents(string zipFilePath);

        void Compress(IEnumerable<string> files, string zipFilePath, int compressionLevel = 5,
            Action<ZipProgressEventArgs> progressHandler = null);
    }
}
