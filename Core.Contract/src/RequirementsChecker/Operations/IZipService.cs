using System.Threading;
using System.Threading.Tasks;

namespace Core.Contract.RequirementsChecker.Operations
{
    public interface IZipService : IOperationBase
    {
        /// <summary>
        /// Both take a token so the caller can stop the work.
        /// </summary>
        Task<UnzipResult> UnZipAsync(UnzipInput input, CancellationToken token);

        Task<ZipResult> ZipAsync(ZipInput input, CancellationToken token);
    }
}
