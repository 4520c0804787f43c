using System.IO;
using Core.Contract.Data.IO;

namespace Core.Service.Data.IO
{
    public class FileService : IFileService
    {
        public Stream OpenRead(string path) => File.OpenRead(path);

        /// <summary>
        /// File.Create truncates an existing file, whereas File.OpenWrite would leave old trailing
        /// bytes.
        /// </summary>
        public Stream OpenWrite(string path) => File.Create(path);

        public FileStream Create(string path) => File.Create(path);

        public bool Exists(string path) => File.Exists(path);

        public void Delete(string path) => File.Delete(path);

        public void Move(string sourceFileName, string destFileName) => File.Move(sourceFileName, destFileName);

        public void WriteAllText(string path, string contents)
        {
            // Creates the target's folders first. GetFullPath resolves a bare file name against
            // the current directory, so GetDirectoryName does not return empty.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, contents);
        }
    }
}
