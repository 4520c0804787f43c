using System;
using System.IO;
using System.Reflection;

namespace Core.Common
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// When the assembly was built: the time its file was written by the build.
        /// </summary>
        public static DateTime GetLinkerTime(this Assembly assembly) => File.GetLastWriteTime(assembly.Location);
    }
}
