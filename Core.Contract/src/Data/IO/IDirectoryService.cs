using System.IO;

namespace Core.Contract.Data.IO
{
    /// <summary>
    /// Folder operations of the services, as System.IO.Directory has them.
    /// </summary>
    public interface IDirectoryService
    {
        bool Exists(string path);

        void CreateDirectory(string path);

        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);
    }
}
