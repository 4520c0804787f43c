using System.IO;
using Core.Contract.Data.IO;

namespace Core.Service.Data.IO
{
    /// <summary>
    /// Thin wrapper over System.IO.Directory behind IDirectoryService.
    /// </summary>
    public class DirectoryService : IDirectoryService
    {
        public bool Exists(string path) => Directory.Exists(path);

        /// <summary>
        /// Creates any missing parent folders, and does nothing if the folder already exists.
        /// </summary>
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption) =>
            Directory.GetFiles(path, searchPattern, searchOption);
    }
}
