/*
 * Holds the application's view of its license and refreshes it on demand. CheckLicenseAsync resets
 * the state and loads the license file off the calling thread. For normal and standalone licenses
 * it then reads the expiry and extra data from the license manager; for concurrent licenses it
 * activates this machine against the license server instead. Status, message, expiry and extra
 * information are exposed as properties, with IsLicensed and RemainDays derived from them, and
 * importing a license copies the file and rechecks at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Core.Common;
using Core.Contract.LicenseCenter;
using Core.Contract.LicenseCenter.ConcurrentLicense;
using Core.Contract.LicenseCenter.ConcurrentLicense.Response;

namespace Core.Service.LicenseCenter
{
    public class GarlelioLicenseService : IGarlelioLicenseService
    {
        private readonly IConcurrentLicenseService _concurrentLicenseService;

        private readonly ILicenseManager _licenseManager;

        public GarlelioLicenseService()
        {
            _concurrentLicenseService = AutofacDependencyInjector.ResolveService<IConcurrentLicenseService>();
            _licenseManager = AutofacDependencyInjector.ResolveService<ILicenseManager>();
        }

        public DateTime ExpirationDate { get; set; }

        public IDictionary<string, string> ExtraLicenseInformation { get; set; }

        public bool IsLicensed => LicenseStatus == LicenseStatusEnum.Normal;

        public string LicenseMessage { get; set; }

        public LicenseStatusEnum LicenseStatus { get; set; }

        /// <summary>
        /// Whole days left plus one, since TimeSpan.Days truncates toward zero: 10.5 days ahead
        /// gives 10 + 1 = 11, and an expiry earlier today gives 0 + 1 = 1.
        /// </summary>
        public int RemainDays => (ExpirationDate - DateTime.Now).Days + 1;

        private async Task LoadConcurrentLicense()
        {
            try
            {
                // Status and message are copied even on failure so they can be shown; expiry and
                // extra data change only on success.
                var activeResult = await _concurrentLicenseService.ActivateCurrentMachine();
                LicenseMessage = activeResult.Messages.FirstOrDefault();
                LicenseStatus = activeResult.Data;
                if (activeResult.Succeeded)
                {
                    ExtraLicenseInformation = _concurrentLicenseService.GetExtraLicenseInformation();
                    ExpirationDate = _concurrentLicenseService.GetExpireDateTime();
                }
            }
            catch (Exception exception)
            {
                // An exception anywhere in activation becomes ErrorInLicenseServer, and the
                // exception text is shown in a message box.
                LicenseStatus = LicenseStatusEnum.ErrorInLicenseServer;
                MessageBox.Show(exception.ToString());
            }
        }

        private void ResetLicenseData()
        {
            LicenseMessage = string.Empty;
            LicenseStatus = LicenseStatusEnum.Unknown;
            ExpirationDate = DateTime.MinValue;
            ExtraLicenseInformation = new Dictionary<string, string>();
        }

        public async Task CheckLicenseAsync()
        {
            ResetLicenseData();
            // InvalidLicenseFile means no license file was found or loaded, so the reset values
            // stay in place.
            LicenseStatus = await Task.Run(() => _licenseManager.LoadLicense());
            if (LicenseStatus is LicenseStatusEnum.InvalidLicenseFile)
            {
                return;
            }

            // A license type of Unknown matches no case and keeps the reset expiry and extra data.
            switch (_licenseManager.GetLicenseType())
            {
                case LicenseTypeEnum.Normal:
                case LicenseTypeEnum.Standalone:
                    ExpirationDate = _licenseManager.GetExpirationDate();
                    ExtraLicenseInformation = _licenseManager.GetExtraLicenseInformation();
                    break;

                case LicenseTypeEnum.Concurrent:
                    // A concurrent license without a server URL is skipped; otherwise the status
                    // read from the file is replaced by the result of activation.
                    if (LicenseStatus is not LicenseStatusEnum.InvalidConcurrentLicense)
                    {
                        await LoadConcurrentLicense();
                    }
                    break;
            }
        }

        public void DeactivateConcurrentUser()
        {
            // Only a concurrent license whose activation ended as Normal holds a seat to release.
            if (_licenseManager.GetLicenseType() is LicenseTypeEnum.Concurrent && LicenseStatus is LicenseStatusEnum.Normal)
            {
                _concurrentLicenseService.Deactivate();
            }
        }

        public async Task ImportLicenseAsync(string licenseFileAddress)
        {
            await _licenseManager.ImportLicenseAsync(licenseFileAddress);
            // Import deletes the old license files before copying, so this recheck loads the
            // copied file.
            await CheckLicenseAsync();
        }
    }
}
