/*
 * Builds SQL Server Management Objects for server access, database backup and restore. The Backup
 * and Restore objects are only configured here and do not run; callers execute them against a
 * Server from CreateServer.
 */
using System.IO;
using Core.Contract.Data;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace GARLELIO.Services.Data.ContextBase
{
    public class SqlManagementObjectFactory : ISqlManagementObjectFactory
    {
        private readonly IDbConnectionService _dbConnectionService;

        public SqlManagementObjectFactory(IDbConnectionService dbConnectionService)
        {
            _dbConnectionService = dbConnectionService;
        }

        /// <summary>
        /// CreateServer
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public Server CreateServer(string connectionString)
        {
            // SMO's ServerConnection is given a Microsoft.Data.SqlClient connection built from the
            // string, not the System.Data.SqlClient type used elsewhere.
            return new Server(new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(connectionString)));
        }

        /// <summary>
        /// CreateBackup
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="backupFilePath"></param>
        /// <returns></returns>
        public Backup CreateBackup(string databaseName, string backupFilePath)
        {
            // A percent notification of 1 raises progress events at every percent, and the whole
            // database is written to a single file device.
            var backup = new Backup { PercentCompleteNotification = 1, Action = BackupActionType.Database, Database = databaseName };
            backup.Devices.Add(new BackupDeviceItem(backupFilePath, DeviceType.File));
            return backup;
        }

        /// <summary>
        /// CreateRestore
        /// </summary>
        /// <param name="newDatabaseName"></param>
        /// <param name="backupFilePath"></param>
        /// <param name="databaseFilePath"></param>
        /// <param name="databaseMdfLogicalName"></param>
        /// <param name="databaseLdfLogicalName"></param>
        /// <returns></returns>
        public Restore CreateRestore(string newDatabaseName, string backupFilePath, string databaseFilePath, string databaseMdfLogicalName, string databaseLdfLogicalName)
        {
            // The log file sits beside the data file; for example "C:\Data\Shop.mdf" and
            // "ShopCopy" give "C:\Data\ShopCopy_log.ldf", while a name with a dot such as
            // "Shop.v2" gives "Shop.ldf".
            var logPath = Path.Combine(Path.GetDirectoryName(databaseFilePath), Path.ChangeExtension(newDatabaseName + "_log", "ldf"));
            var restore = new Restore { PercentCompleteNotification = 1, Action = RestoreActionType.Database, Database = newDatabaseName };

            restore.Devices.Add(new BackupDeviceItem(backupFilePath, DeviceType.File));
            // The logical names must match the files inside the backup; relocating them gives the
            // restored copy its own physical files instead of the paths recorded in the backup.
            restore.RelocateFiles.Add(new RelocateFile(databaseMdfLogicalName, databaseFilePath));
            restore.RelocateFiles.Add(new RelocateFile(databaseLdfLogicalName, logPath));

            return restore;
        }
    }
}
