using System.Threading.Tasks;
using Core.Contract.LicenseCenter.ConcurrentLicense.Response;

namespace Core.Contract.LicenseCenter.ConcurrentLicense
{
    public interface IClientUserManager
    {
        Task<IResultBase> ActivateAsync();

        Task<IResultBase> DeactivateAsync();

        Task<ClientLicenseInfoResponse> GetLicenseInformationAsync();

        /// <summary>
        /// Keeps this client's concurrent seat held on the server.
        /// </summary>
        Task<IResultBase> KeepAliveAsync();
    }
}
