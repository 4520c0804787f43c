using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Contract.LicenseCenter
{
    public interface ILicenseManager
    {
        /// <summary>
        /// Raised when a license has been loaded.
        /// </summary>
        event EventHandler LicenseLoaded;

        DateTime GetExpirationDate();

        Dictionary<string, string> GetExtraLicenseInformation();

        string GetHardwareId();

        string GetLicenseExtension();

        string GetLicenseFileAddress();

        string GetLicenseServerUrl();

        LicenseStatusEnum GetLicenseStatus();

        LicenseTypeEnum GetLicenseType();

        Task ImportLicenseAsync(string licenseFileAddress);

        /// <summary>
        /// Returns the status of the license loaded.
        /// </summary>
        LicenseStatusEnum LoadLicense();
    }
}
