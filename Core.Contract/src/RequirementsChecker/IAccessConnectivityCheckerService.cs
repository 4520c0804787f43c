using Core.Contract.RequirementsChecker.Operations;

namespace Core.Contract.RequirementsChecker
{
    /// <summary>
    /// Checks that the Access Database Engine (ACE OLE DB provider) is installed: Check returns true when nothing needs installing.
    /// </summary>
    public interface IAccessConnectivityCheckerService : IOperationBase
    {
        bool Check();
    }
}
