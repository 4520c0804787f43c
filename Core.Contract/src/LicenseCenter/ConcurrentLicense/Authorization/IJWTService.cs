using System;

namespace Core.Contract.LicenseCenter.ConcurrentLicense.Authorization
{
    public interface IJWTService
    {
        /// <summary>
        /// Reads the expiry time from the token.
        /// </summary>
        DateTime GetExpireDateTime(string accessToken);
    }
}
