using System.Collections.Generic;
using Core.Contract.RequirementsChecker.Operations;

namespace Core.Contract.RequirementsChecker
{
    /// <summary>
    /// Checks that SQL Server LocalDB is installed and that the current login is sysadmin on it.
    /// </summary>
    public interface ISqlServerLocalDbCheckerService : IOperationBase
    {
        OperationProgress CheckerProgress { get; }

        IReadOnlyList<string> InstalledInstances { get; }

        IReadOnlyList<string> InstalledVersions { get; }

        bool Check();
    }
}
