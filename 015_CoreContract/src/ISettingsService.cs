namespace Core.Contract
{
    public interface ISettingsService
    {
        Settings Load();
    }

    public class Settings
    {
        public DatabaseSettings DatabaseSettingsV2_1 { get; set; }
    }

    public class DatabaseSettings
    {
        /// <summary>
        /// The connection to the SQL Server LocalDB engine; empty means the default one.
        /// </summary>
        public string ActiveSqlServerLocalDbEngineConnection { get; set; }
    }
}
