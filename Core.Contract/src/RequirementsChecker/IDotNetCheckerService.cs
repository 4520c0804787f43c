using Core.Contract.RequirementsChecker.Operations;

namespace Core.Contract.RequirementsChecker
{
    /// <summary>
    /// Checks that .NET Framework 4 is installed: Check returns true when nothing needs installing.
    /// </summary>
    public interface IDotNetCheckerService : IOperationBase
    {
        bool Check();
    }
}
