/*
 * Checks whether SQL Server engines and databases can be reached and reads the engine's release
 * year. Connection strings are first reshaped through IDbConnectionService, to master or with a
 * short nine-second timeout, then opened through IDbConnectionFactory. The two Ensure methods
 * signal failure by letting the exception from opening propagate. IsEngineInstanceAvailable
 * reports failure through its return value instead: it classifies the string, then asks the
 * LocalDB service or the SQL Server service depending on the type. When it reports a failure, its
 * errorPrompt flag decides whether the message goes to the user or to the log.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Runtime.CompilerServices;
using System.Windows;
using Core.Common.Logger;
using Core.Contract.Data;
using Core.Contract.Data.Engines;
using Core.Contract.Interfaces.Mvvm;
using GARLELIO.Services.Data.Contract;
using System.Data.SqlClient;

namespace GARLELIO.Services.Data.ContextBase
{
    public class DbEngineConnectivityService : IDbEngineConnectivityService
    {
        /// <summary>
        /// Nine seconds, so availability probes fail fast instead of waiting the 72-second default.
        /// </summary>
        private const int SmallOperationConnectTimeout = 9;

        public DbEngineConnectivityService(IDbConnectionFactory dbConnectionFactory, ISqlServerService sqlServerService, ISqlServerLocalDbService sqlServerLocalDbService, IDbConnectionService dbConnectionService, IDisplayMessageService displayMessageService, IDbCommandFactory dbCommandFactory)
        {
            DbConnectionFactory = dbConnectionFactory;
            SqlServerService = sqlServerService;
            SqlServerLocalDbService = sqlServerLocalDbService;
            DbConnectionService = dbConnectionService;
            DisplayMessageService = displayMessageService;
            DbCommandFactory = dbCommandFactory;
        }

        /// <summary>
        /// DbConnectionFactory
        /// </summary>
        protected IDbConnectionFactory DbConnectionFactory { get; }

        /// <summary>
        /// SqlServerLocalDbService
        /// </summary>
        protected ISqlServerLocalDbService SqlServerLocalDbService { get; }

        /// <summary>
        /// SqlServerService
        /// </summary>
        protected ISqlServerService SqlServerService { get; }

        /// <summary>
        /// DbConnectionService
        /// </summary>
        protected IDbConnectionService DbConnectionService { get; }

        /// <summary>
        /// DisplayMessageService
        /// </summary>
        protected IDisplayMessageService DisplayMessageService { get; }

        /// <summary>
        /// DbCommandFactory
        /// </summary>
        protected IDbCommandFactory DbCommandFactory { get; }

        /// <summary>
        /// EnsureInstanceNameIsProvided
        /// </summary>
        /// <param name="instanceName"></param>
        protected void EnsureInstanceNameIsProvided(string instanceName)
        {
            // Also used to validate whole connection strings, so any empty argument is reported
            // under the name "instanceName".
            if (string.IsNullOrEmpty(instanceName))
            {
                throw new ArgumentNullException("instanceName");
            }
        }

        /// <summary>
        /// EnsureInstanceConnectivity
        /// </summary>
        /// <param name="connectionString"></param>
        public void EnsureInstanceConnectivity(string connectionString)
        {
            EnsureInstanceNameIsProvided(connectionString);

            // Opening master tests that the server and login are reachable without requiring the
            // project database to exist.
            var builder = DbConnectionService.GetConnectionStringBuilderOnMaster(connectionString, SmallOperationConnectTimeout);
            using (var connection = DbConnectionFactory.CreateConnection(builder.ConnectionString))
            {
                // Open throws when the engine cannot be reached; the connection is closed straight
                // away and disposed by the using block.
                connection.Open();
                connection.Close();
            }
        }

        /// <summary>
        /// EnsureDatabaseConnectivity
        /// </summary>
        /// <param name="connectionString"></param>
        public void EnsureDatabaseConnectivity(string connectionString)
        {
            EnsureInstanceNameIsProvided(connectionString);

            // Keeps the catalog named in the string, so this also fails when the database itself
            // is missing or inaccessible.
            var builder = DbConnectionService.CreateConnectionStringBuilder(connectionString, SmallOperationConnectTimeout);
            using (var connection = DbConnectionFactory.CreateConnection(builder.ConnectionString))
            {
                connection.Open();
                connection.Close();
            }
        }

        /// <summary>
        /// IsLocalDbInstanceAvailable
        /// </summary>
        /// <param name="instanceName"></param>
        public bool IsLocalDbInstanceAvailable(string instanceName)
        {
            EnsureInstanceNameIsProvided(instanceName);

            // InstanceExists is only asked when LocalDB is installed at all.
            return SqlServerLocalDbService.IsLocalDBInstalled() && SqlServerLocalDbService.InstanceExists(instanceName);
        }

        /// <summary>
        /// IsEngineInstanceAvailable
        /// </summary>
        /// <returns></returns>
        public bool IsEngineInstanceAvailable(string connectionString, bool errorPrompt = true, [CallerMemberName]string callerName = "", [CallerFilePath]string callerFilePath = "", [CallerLineNumber]int callerLine = 0)
        {
            var dbConnectionType = DbConnectionService.GetConnectionType(connectionString);
            switch (dbConnectionType)
            {
                case DatabaseConnectionType.SqlLocal:
                    // An empty instance name makes IsLocalDbInstanceAvailable throw rather than
                    // return false.
                    var instanceName = SqlServerLocalDbService.GetInstanceNameFromConnectionString(connectionString);
                    if (IsLocalDbInstanceAvailable(instanceName))
                    {
                        return true;
                    }

                    // After reporting, the break leads to the final return false.
                    HandleError($"Instance '{instanceName}' is not installed or running.");
                    break;

                case DatabaseConnectionType.SqlEmbedded:
                    // For a local named instance, availability is just whether its service is
                    // running; no message is shown or logged when it is not.
                    return SqlServerService.IsServiceRunning(new SqlConnectionStringBuilder(connectionString));

                case DatabaseConnectionType.SqlServerDb:
                    // Remote servers are assumed available without being contacted.
                    return true;

                default:
                    // Covers Unknown, which GetConnectionType returns for an empty string, and any
                    // type without a case.
                    HandleError($"Could not resolve instance name from connection string: '{connectionString}'");
                    break;
            }

            return false;

            // Handle error.
            void HandleError(string errorMessage, Exception ex = null)
            {
                // With errorPrompt set the message box replaces logging; otherwise the error is
                // only logged.
                if (errorPrompt)
                {
                    DisplayMessageService.ShowMessage(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The caller details are those of the code that called IsEngineInstanceAvailable,
                // filled in by its caller-info attributes.
                AppLogger.LogDbError(errorMessage, ex, callerName, callerFilePath, callerLine);
            }
        }

        /// <summary>
        /// GetEngineVersion
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public int GetEngineVersion(SqlConnectionStringBuilder connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            // Connects to master so the version can be read even when the target database is
            // missing.
            var builder = DbConnectionService.GetConnectionStringBuilderOnMaster(connectionString.ConnectionString, SmallOperationConnectTimeout);
            using (var connection = DbConnectionFactory.CreateConnection(builder.ConnectionString))
            {
                connection.Open();

                using (var cmd = DbCommandFactory.CreateCommand(connection, "SELECT @@VERSION"))
                {
                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        dr.Read();
                        // @@VERSION returns one row with one text column; for "Microsoft SQL
                        // Server 2017 (RTM-CU...) ..." the checks below return 2017.
                        var sqlVersionPrefix = dr.GetString(0);

                        // Matches the product name with its release year in the @@VERSION text in
                        // ascending order and returns the first year found. A release not listed gives 0.
                        if (sqlVersionPrefix.Contains("SQL Server 2012"))
                        {
                            return 2012;
                        }

                        if (sqlVersionPrefix.Contains("SQL Server 2014"))
                        {
                            return 2014;
                        }

                        if (sqlVersionPrefix.Contains("SQL Server 2016"))
                        {
                            return 2016;
                        }

                        if (sqlVersionPrefix.Contains("SQL Server 2017"))
                        {
                            return 2017;
                        }

                        if (sqlVersionPrefix.Contains("SQL Server 2019"))
                        {
                            return 2019;
                        }

                        return 0;
                    }
                }
            }
        }
    }
}
