/*
 * Reads the download link for each requirement from the appSettings section of the running
 * executable's configuration file, with one property per requirement.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace GARLELIO.RequirementsInstaller
{
    [SuppressMessage("Microsoft.Naming", "CA1707:IdentifiersShouldNotContainUnderscores", Justification = "To match exact requirement names and download keyss")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", Justification = "To match exact requirement names and download keyss")]
    public static class RequirementsInstallersConfiguration
    {
        /// <summary>
        /// Each key equals its own constant name, so the config entry must be named, for example,
        /// AccessConnectivityEngineX64DownloadLink.
        /// </summary>
        private const string AccessConnectivityEngineX64DownloadLink = nameof(AccessConnectivityEngineX64DownloadLink);
        private const string DotNet40DownloadLink = nameof(DotNet40DownloadLink);
        private const string GeoCoderDownloadLink = nameof(GeoCoderDownloadLink);
        private const string SqlServerExpressX64DownloadLink = nameof(SqlServerExpressX64DownloadLink);
        private const string SqlServerLocalDbX64DownloadLink = nameof(SqlServerLocalDbX64DownloadLink);
        private const string GARLELIOInstallerX64DownloadLink = nameof(GARLELIOInstallerX64DownloadLink);

        /// <summary>
        /// A missing key makes the indexer return null, and reading Value then throws.
        /// </summary>
        public static string AccessConnectivityEngineX64 => Settings[AccessConnectivityEngineX64DownloadLink].Value;
        public static string DotNet40 => Settings[DotNet40DownloadLink].Value;
        public static string GeoCoder => Settings[GeoCoderDownloadLink].Value;
        public static string SqlServerExpressX64 => Settings[SqlServerExpressX64DownloadLink].Value;
        public static string SqlServerLocalDbX64 => Settings[SqlServerLocalDbX64DownloadLink].Value;
        public static string GARLELIOInstallerX64 => Settings[GARLELIOInstallerX64DownloadLink].Value;

        /// <summary>
        /// Opens the executable's configuration on every property read, with no caching here.
        /// </summary>
        private static KeyValueConfigurationCollection Settings => ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
    }
}
