using Microsoft.SqlServer.Management.Smo;

namespace Core.Contract.Data
{
    public interface ISqlManagementObjectFactory
    {
        /// <summary>
        /// Builds SQL Server Management Objects for server, backup and restore work.
        /// </summary>
        Server CreateServer(string connectionString);

        Backup CreateBackup(string databaseName, string backupFilePath);

        /// <summary>
        /// The data and log files of the restored database are named by their logical names in the
        /// backup.
        /// </summary>
        Restore CreateRestore(string newDatabaseName, string backupFilePath, string databaseFilePath, string databaseMdfLogicalName, string databaseLdfLogicalName);
    }
}
