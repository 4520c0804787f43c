using System.Data.SqlClient;

namespace Core.Contract.Data.Engines
{
    /// <summary>
    /// Checks on a full SQL Server instance rather than LocalDB.
    /// </summary>
    public interface ISqlServerService
    {
        bool IsInstalled(string instanceName);

        bool IsServiceRunning(SqlConnectionStringBuilder connection);

        bool HasSysAdminRole(string connectionString);
    }
}
