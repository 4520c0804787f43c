using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Contract.LicenseCenter.ConcurrentLicense.Response;

namespace Core.Contract.LicenseCenter.ConcurrentLicense
{
    public interface IConcurrentLicenseService
    {
        /// <summary>
        /// The result carries the license status in Data.
        /// </summary>
        Task<IResult<LicenseStatusEnum>> ActivateCurrentMachine();

        void Deactivate();

        DateTime GetExpireDateTime();

        IDictionary<string, string> GetExtraLicenseInformation();
    }
}
