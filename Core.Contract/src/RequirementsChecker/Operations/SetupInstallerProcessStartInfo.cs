using System.Diagnostics;

namespace Core.Contract.RequirementsChecker.Operations
{
    /// <summary>
    /// How the requirement installers are started: elevated, quiet and without restarting.
    /// </summary>
    public static class SetupInstallerProcessStartInfo
    {
        /// <summary>
        /// Both installers run elevated (runas) with no restart, but take different quiet switches:
        /// "/q" here, "/quiet" below.
        /// </summary>
        public static ProcessStartInfo GetDotNetInstallerProcessStartInfo(string setupFilePath) =>
            new ProcessStartInfo { FileName = setupFilePath, Arguments = "/q /norestart", Verb = "runas", ErrorDialog = true };

        public static ProcessStartInfo GetAccessDatabaseEngineInstallerProcessStartInfo(string setupFilePath) =>
            new ProcessStartInfo { FileName = setupFilePath, Arguments = "/quiet /norestart", Verb = "runas", ErrorDialog = true };
    }
}
