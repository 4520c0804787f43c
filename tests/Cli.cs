using System;
using System.IO;

namespace GARLELIO.Tests
{
    /// <summary>What the command tests share: the files of the Data folder and a run of a command.</summary>
    internal static class Cli
    {
        public static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

        public static (int Code, string Output) Run(params string[] args)
        {
            var output = new StringWriter();
            var code = new Commands(output).Run(args);
            return (code, output.ToString());
        }
    }
}
