using System.IO;

namespace Core.Contract.Data.IO
{
    /// <summary>
    /// File operations of the services, as System.IO.File has them.
    /// </summary>
    public interface IFileService
    {
        Stream OpenRead(string path);

        Stream OpenWrite(string path);

        FileStream Create(string path);

        bool Exists(string path);

        void Delete(string path);

        void Move(string sourceFileName, string destFileName);

        void WriteAllText(string path, string contents);
    }
}
