using System.Collections.Generic;
using MartinCostello.SqlLocalDb;

namespace Core.Contract.Data.Engines
{
    /// <summary>
    /// Queries on SQL Server LocalDB, using the SqlLocalDb library's instance and version types.
    /// </summary>
    public interface ISqlServerLocalDbService
    {
        IReadOnlyList<string> Versions { get; }

        bool IsLocalDBInstalled();

        IReadOnlyList<ISqlLocalDbInstanceInfo> GetInstances();

        IReadOnlyList<ISqlLocalDbVersionInfo> GetVersions();

        bool InstanceExists(string instanceName);

        string GetInstanceNameFromConnectionString(string connectionString);
    }
}
