using System;
using System.Diagnostics;

namespace Core.Common.Logger
{
    /// <summary>
    /// The program's log, written through System.Diagnostics.Trace with the level and, for
    /// errors, where they were raised.
    /// </summary>
    public static class AppLogger
    {
        public static void LogDbInfo(string message) => Trace.TraceInformation(message);

        public static void LogDbWarning(string message) => Trace.TraceWarning(message);

        public static void LogDbError(string message, Exception exception = null, string callerName = null, string callerFilePath = null, int callerLine = 0) =>
            Trace.TraceError(callerName == null ? $"{message} {exception}" : $"{message} {exception} ({callerName} in {callerFilePath}:{callerLine})");
    }
}
