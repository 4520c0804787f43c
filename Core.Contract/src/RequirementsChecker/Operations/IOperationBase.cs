using System.Collections.Generic;
using Prism.Commands;

namespace Core.Contract.RequirementsChecker.Operations
{
    /// <summary>
    /// An operation that reports its progress to ProgressChangedCommand and keeps a history of it.
    /// </summary>
    public interface IOperationBase
    {
        DelegateCommand<OperationProgress> ProgressChangedCommand { get; set; }

        List<string> History { get; }

        void LogServiceHistory(string serviceName, OperationProgress log);
    }
}
