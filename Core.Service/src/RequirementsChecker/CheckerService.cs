using Core.Contract.RequirementsChecker.Operations;
using Core.Service.RequirementsChecker.Operations;

namespace Core.Service.RequirementsChecker
{
    /// <summary>
    /// Base of the requirement checkers: Check tells whether the requirement is met, and
    /// CheckerProgress holds its last report.
    /// </summary>
    public abstract class CheckerService : OperationBase
    {
        public OperationProgress CheckerProgress { get; set; }

        public abstract bool Check();
    }
}
