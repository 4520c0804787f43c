using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Contract.LicenseCenter
{
    public interface IGarlelioLicenseService
    {
        DateTime ExpirationDate { get; set; }

        IDictionary<string, string> ExtraLicenseInformation { get; set; }

        bool IsLicensed { get; }

        string LicenseMessage { get; set; }

        LicenseStatusEnum LicenseStatus { get; set; }

        /// <summary>
        /// Derived, like IsLicensed; both have no setter.
        /// </summary>
        int RemainDays { get; }

        Task CheckLicenseAsync();

        void DeactivateConcurrentUser();

        /// <summary>
        /// Takes the path of the license file to import.
        /// </summary>
        Task ImportLicenseAsync(string licenseFileAddress);
    }
}
