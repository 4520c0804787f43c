namespace Core.Contract
{
    public interface ISettingsService
    {
        Setting.ApplicationSettings.Settings Load();
    }

    public class DatabaseSettings
    {
        /// <summary>
        /// The connection to the SQL Server LocalDB engine; empty means the default one.
        /// </summary>
        public string ActiveSqlServerLocalDbEngineConnection { get; set; }
    }
}

namespace Core.Contract.Setting.ApplicationSettings
{
    public partial class Settings
    {
        public DatabaseSettings DatabaseSettingsV2_1 { get; set; }
    }
}
