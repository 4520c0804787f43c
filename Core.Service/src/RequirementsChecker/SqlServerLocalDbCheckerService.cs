/*
 * Checks that SQL Server LocalDB is installed and that the configured connection has the sysadmin
 * role, returning true only when both hold. Check logs every instance and version it finds as
 * progress, stores their names in InstalledInstances and InstalledVersions, then asks
 * SqlServerService about the role using the connection string chosen by HasAdminRole. A
 * SqlException for a failed login is reported as an internal failure, and any other exception,
 * from the role check or earlier, becomes an exception report. Check turns every failure into a
 * report and a false result instead of throwing.
 */
using Core.Contract;
using Core.Contract.Data;
using Core.Contract.Data.Engines;
using Core.Contract.RequirementsChecker;
using MartinCostello.SqlLocalDb;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Core.Service.RequirementsChecker
{
    public class SqlServerLocalDbCheckerService : CheckerService, ISqlServerLocalDbCheckerService
    {
        public SqlServerLocalDbCheckerService(
            ISqlServerLocalDbService sqlServerLocalDbService,
            ISqlServerService sqlServerService,
            IDbConnectionService dbConnectionService,
            ISettingsService settingsService)
        {
            SqlServerLocalDbService = sqlServerLocalDbService;
            SqlServerService = sqlServerService;
            DbConnectionService = dbConnectionService;
            SettingsService = settingsService;
        }

        #region Properties

        public IReadOnlyList<string> InstalledInstances { get; protected set; }
        public IReadOnlyList<string> InstalledVersions { get; protected set; }

        public ISettingsService SettingsService { get; }

        public ISqlServerLocalDbService SqlServerLocalDbService { get; set; }

        public IDbConnectionService DbConnectionService { get; set; }

        public ISqlServerService SqlServerService { get; set; }

        #endregion Properties

        public override bool Check()
        {
            bool result = false;
            try
            {
                if (SqlServerLocalDbService.IsLocalDBInstalled())
                {
                    var instances = SqlServerLocalDbService.GetInstances().ToList();
                    var versions = SqlServerLocalDbService.GetVersions().ToList();

                    // The total has one step per logged item plus one for the final verdict; two
                    // instances and one version give 4.
                    CheckerProgress = ReportStarted(instances.Count + versions.Count + 1, "Start checking...");
                    instances.ForEach(x =>
                    {
                        CheckerProgress = ReportProgress($"Founded Instance: Name: '{x.Name}', " +
                            $"Exists: '{x.Exists}', " +
                            $"IsRunning: '{x.IsRunning}', " +
                            $"IsShared: '{x.IsShared}', " +
                            $"SharedName: '{x.SharedName}', " +
                            $"LocalDbVersion: '{x.LocalDbVersion}'");
                    });
                    versions.ForEach(x =>
                    {
                        CheckerProgress = ReportProgress($"Founded Version: Name: '{x.Name}', " +
                            $"Exists: '{x.Exists}', " +
                            $"Version: '{x.Version}'");
                    });

                    // Versions is taken from the service's property, not from the list enumerated
                    // above.
                    InstalledVersions = SqlServerLocalDbService.Versions;

                    // GetInstances is called a second time here; only the names are kept.
                    InstalledInstances = new List<string>(SqlServerLocalDbService.GetInstances()
                        .Select(a => a.Name));

                    try
                    {
                        var hasAdminRole = HasAdminRole();
                        if (hasAdminRole.hasAdminRole)
                        {
                            CheckerProgress = ReportCompleted($"Service is installed and has admin role.");
                            result = true;
                        }
                        else
                        {
                            CheckerProgress = ReportInternalFailureOccurred($"Service is installed But does not have admin role for instance '{hasAdminRole.instanceName}'.");
                            result = false;
                        }
                    }
                    catch (Exception e) when
                        (e is SqlException && e.Message.Contains("Login failed for user "))
                    {
                        // The exception filter only catches SqlExceptions whose message contains a
                        // failed login, so other errors from the role check go on to the outer
                        // catch.
                        string message = "Could not make current login as sysadmin, please contact your DBA to do it.";
                        CheckerProgress = ReportInternalFailureOccurred(message);
                        result = false;
                    }
                }
                else
                {
                    // Without LocalDB, instances and versions are not enumerated, so
                    // InstalledInstances and InstalledVersions keep their earlier values.
                    CheckerProgress = ReportInternalFailureOccurred("Engine is not installed.");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // Reached by failures from the installation check, the enumeration, or the role
                // check when its filter did not match; the result stays false.
                CheckerProgress = ReportException(ex, message: "Engine installation checking failed.");
                result = false;
            }

            return result;
        }

        #region Helper Functions

        protected (bool hasAdminRole, string instanceName) HasAdminRole()
        {
            var settings = SettingsService.Load();
            string connectionString;
            // An empty or missing saved connection falls back to the connection string built by
            // DbConnectionService.
            if (string.IsNullOrEmpty(settings.DatabaseSettingsV2_1.ActiveSqlServerLocalDbEngineConnection))
            {
                connectionString = DbConnectionService.CreateConnectionStringBuilder().ConnectionString;
            }
            else
            {
                connectionString = settings.DatabaseSettingsV2_1.ActiveSqlServerLocalDbEngineConnection;
            }

            // The instance name only feeds the failure message; HasSysAdminRole alone decides the
            // result.
            var instanceName = SqlServerLocalDbService.GetInstanceNameFromConnectionString(connectionString);
            return (SqlServerService.HasSysAdminRole(connectionString), instanceName);
        }

        #endregion Helper Functions
    }
}
