using System.Collections.Generic;

namespace Core.Contract.Data.Engines
{
    public interface ISqlServerLocalDbService
    {
        IReadOnlyList<string> Versions { get; }

        bool IsLocalDBInstalled();

        bool InstanceExists(string instanceName);

        string GetInstanceNameFromConnectionString(string connectionString);
    }
}
