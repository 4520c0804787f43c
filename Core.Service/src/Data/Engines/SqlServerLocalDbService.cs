using System.Collections.Generic;
using System.Data.SqlClient;
using Core.Contract.Data.Engines;
using MartinCostello.SqlLocalDb;

namespace Core.Service.Data.Engines
{
    /// <summary>
    /// SQL Server LocalDB on this machine, through the SqlLocalDb library.
    /// </summary>
    public class SqlServerLocalDbService : ISqlServerLocalDbService
    {
        private readonly SqlLocalDbApi _localDbApi = new SqlLocalDbApi();

        public IReadOnlyList<string> Versions => _localDbApi.Versions;

        public bool IsLocalDBInstalled() => _localDbApi.IsLocalDBInstalled();

        public IReadOnlyList<ISqlLocalDbInstanceInfo> GetInstances() => _localDbApi.GetInstances();

        public IReadOnlyList<ISqlLocalDbVersionInfo> GetVersions() => _localDbApi.GetVersions();

        public bool InstanceExists(string instanceName) => _localDbApi.InstanceExists(instanceName);

        /// <summary>
        /// The instance part of the data source: "MSSQLLocalDB" for "(localdb)\MSSQLLocalDB".
        /// </summary>
        public string GetInstanceNameFromConnectionString(string connectionString)
        {
            var dataSource = new SqlConnectionStringBuilder(connectionString).DataSource;
            return dataSource.Substring(dataSource.IndexOf('\\') + 1);
        }
    }
}
