using System;
using System.IO;

namespace GARLELIO.Tests
{
    /// <summary>What the command tests share: the files of the Data folder and a run of a command.</summary>
    internal static class Cli
    {
        public static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

        /// <summary>A new path in the temp folder, holding the text when one is given.</summary>
        public static string TempPath(string extension = "", string text = null)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            if (text != null) File.WriteAllText(path, text);
            return path;
        }

        public static (int Code, string Output) Run(params string[] args)
        {
            var output = new StringWriter();
            var code = new Commands(output).Run(args);
            return (code, output.ToString());
        }
    }
}
