using System;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceProcess;
using Core.Contract.Data.Engines;

namespace GARLELIO.Services.Data.ContextBase
{
    /// <summary>
    /// A SQL Server engine as Windows runs it: each instance is the service MSSQL$NAME, the
    /// default instance is MSSQLSERVER.
    /// </summary>
    public class SqlServerService : ISqlServerService
    {
        private const string DefaultInstanceServiceName = "MSSQLSERVER";

        /// <summary>
        /// A null or empty name, or "MSSQLSERVER" in any case, means the default instance. Service
        /// names are compared ignoring case.
        /// </summary>
        public bool IsInstalled(string instanceName)
        {
            var serviceName = GetServiceName(instanceName);
            return ServiceController.GetServices().Any(s => string.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsServiceRunning(SqlConnectionStringBuilder connection)
        {
            // The instance is what follows the backslash of the data source, e.g. ".\sqlexpress".
            var dataSource = connection.DataSource;
            // With no backslash the default instance is assumed. For example, "localhost" maps to
            // MSSQLSERVER and ".\sqlexpress" maps to MSSQL$sqlexpress.
            var slash = dataSource.IndexOf('\\');
            var serviceName = GetServiceName(slash < 0 ? null : dataSource.Substring(slash + 1));
            var service = ServiceController.GetServices().FirstOrDefault(s => string.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
            // An instance with no matching service counts as not running.
            return service != null && service.Status == ServiceControllerStatus.Running;
        }

        public bool HasSysAdminRole(string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("SELECT IS_SRVROLEMEMBER('sysadmin')", connection))
            {
                connection.Open();
                // Only a result of exactly 1 counts as membership of sysadmin.
                return Convert.ToInt32(command.ExecuteScalar()) == 1;
            }
        }

        private static string GetServiceName(string instanceName) =>
            string.IsNullOrEmpty(instanceName) || string.Equals(instanceName, DefaultInstanceServiceName, StringComparison.OrdinalIgnoreCase)
                ? DefaultInstanceServiceName
                : "MSSQL$" + instanceName;
    }
}
