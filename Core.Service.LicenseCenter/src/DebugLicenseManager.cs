/*
 * Implements the license manager without a license file or server: it reports a Normal license
 * type, a fixed hardware id and empty server data. Its license lasts 30 days from the entry
 * assembly's link time, worked out when LoadLicense runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Core.Common;
using Core.Contract.LicenseCenter;

namespace Core.Service.LicenseCenter
{
    public class DebugLicenseManager : ILicenseManager
    {
        /// <summary>
        /// Validity window in days, counted from the entry assembly's link time.
        /// </summary>
        private const int TotalDaysWorkingForDebug = 30;
        private DateTime _expirationDate;

        private LicenseStatusEnum _licenseStatusEnum;


        public event EventHandler LicenseLoaded;

        public DateTime GetExpirationDate()
        {
            return _expirationDate;
        }

        public Dictionary<string, string> GetExtraLicenseInformation()
        {
            return new Dictionary<string, string>();
        }

        public string GetHardwareId()
        {
            // Every machine reports this same fixed hardware id.
            return "---Debug---";
        }

        public string GetLicenseExtension()
        {
            return string.Empty;
        }

        public string GetLicenseFileAddress()
        {
            return string.Empty;
        }

        public string GetLicenseServerUrl()
        {
            return string.Empty;
        }

        public LicenseStatusEnum GetLicenseStatus()
        {
            // Returns the value cached by LoadLicense, which is the enum's default until
            // LoadLicense has run.
            return _licenseStatusEnum;
        }

        public LicenseTypeEnum GetLicenseType()
        {
            return LicenseTypeEnum.Normal;
        }

        public Task ImportLicenseAsync(string licenseFileAddress)
        {
            return Task.CompletedTask;
        }

        public LicenseStatusEnum LoadLicense()
        {
            _expirationDate = Assembly.GetEntryAssembly().GetLinkerTime().AddDays(TotalDaysWorkingForDebug);
            // Normal while the current time is at or before link time plus 30 days, LicenseExpired
            // after that.
            _licenseStatusEnum = DateTime.Now <= _expirationDate ? LicenseStatusEnum.Normal : LicenseStatusEnum.LicenseExpired;

            return _licenseStatusEnum;
        }
    }
}
