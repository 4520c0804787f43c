using System.Threading.Tasks;
using Core.Contract.LicenseCenter.ConcurrentLicense.Response;

namespace Core.Contract.LicenseCenter.ConcurrentLicense.Authorization
{
    public interface IAuthenticationManager
    {
        /// <summary>
        /// The outcome is reported through Succeeded and Messages.
        /// </summary>
        Task<IResultBase> Login(string email, string password);

        /// <summary>
        /// On success the token string is in Data.
        /// </summary>
        Task<IResult<string>> TryRefreshToken();
    }
}
