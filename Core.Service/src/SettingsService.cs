using System.Configuration;
using Core.Contract;
using Core.Contract.Setting.ApplicationSettings;

namespace Core.Service
{
    /// <summary>
    /// The program's settings, from its configuration file's appSettings.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Only the LocalDB connection setting is read. A missing key yields null, not an
        /// exception.
        /// </summary>
        public Settings Load() => new Settings
        {
            DatabaseSettingsV2_1 = new DatabaseSettings
            {
                ActiveSqlServerLocalDbEngineConnection = ConfigurationManager.AppSettings["ActiveSqlServerLocalDbEngineConnection"]
            }
        };
    }
}
