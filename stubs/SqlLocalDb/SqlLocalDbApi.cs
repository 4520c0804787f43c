// Stand-in for the SQL Server LocalDB library (MartinCostello.SqlLocalDb), which no registry serves
// here. SQL Server LocalDB runs only on Windows, so this machine has none: the stand-in reports
// LocalDB as not installed, with no instances and no versions.
using System;
using System.Collections.Generic;

namespace MartinCostello.SqlLocalDb
{
    public interface ISqlLocalDbInstanceInfo
    {
        string Name { get; }

        bool Exists { get; }

        bool IsRunning { get; }

        bool IsShared { get; }

        string SharedName { get; }

        Version LocalDbVersion { get; }
    }

    public interface ISqlLocalDbVersionInfo
    {
        string Name { get; }

        bool Exists { get; }

        Version Version { get; }
    }

    public class SqlLocalDbApi
    {
        public IReadOnlyList<string> Versions { get; } = Array.Empty<string>();

        public bool IsLocalDBInstalled() => false;

        public IReadOnlyList<ISqlLocalDbInstanceInfo> GetInstances() => Array.Empty<ISqlLocalDbInstanceInfo>();

        public IReadOnlyList<ISqlLocalDbVersionInfo> GetVersions() => Array.Empty<ISqlLocalDbVersionInfo>();

        public bool InstanceExists(string instanceName) => false;
    }
}
