using Core.Contract.RequirementsChecker.Operations;

namespace Core.Contract.RequirementsChecker
{
    /// <summary>
    /// Checks that the GeoCoder database the installer puts in place is there: Check returns true when nothing needs installing.
    /// </summary>
    public interface IGeoCoderCheckerService : IOperationBase
    {
        bool Check();
    }
}
