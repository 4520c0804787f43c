using System.Threading;
using System.Threading.Tasks;

namespace Core.Contract.RequirementsChecker.Operations
{
    public interface ISetupInstallerService : IOperationBase
    {
        /// <summary>
        /// The token lets the caller stop waiting for the installer.
        /// </summary>
        Task<SetupInstallerResult> InstallAsync(SetupInstallerInput input, CancellationToken token);
    }
}
