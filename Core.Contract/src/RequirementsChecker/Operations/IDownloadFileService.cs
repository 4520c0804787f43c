using System.Threading;
using System.Threading.Tasks;

namespace Core.Contract.RequirementsChecker.Operations
{
    public interface IDownloadFileService : IOperationBase
    {
        /// <summary>
        /// The token lets the caller stop the download.
        /// </summary>
        Task<DownloadFileResult> DownloadAsync(DownloadFileInput input, CancellationToken token);
    }
}
