/*
 * Manages the license file kept in the process's current directory and reads its state through the
 * License.Status API. LoadLicense picks the license file with the newest creation time, loads it,
 * works out the status and raises LicenseLoaded so listeners can read values such as the server
 * URL. The type follows from the loaded data: no file or no key/value entries gives Unknown, an
 * enabled hardware lock gives Standalone, anything else Concurrent, and the status is then derived
 * per type. Importing deletes all license files in that directory before copying the new one in.
 */
using Core.Contract.LicenseCenter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;


namespace Core.Service.LicenseCenter
{
    public class LicenseManager : ILicenseManager
    {
        /// <summary>
        /// Files are matched by the pattern "*." plus this value, both when import cleans up and
        /// when a license is loaded.
        /// </summary>
        private const string LicenseExtenstion = "privoraLicense";

        private const string LicenseServerUrlKey = "LicenseServerUrl";

        /// <summary>
        /// Set by LoadLicense once a file is found; while it is empty, GetLicenseType returns
        /// Unknown.
        /// </summary>
        private string _licenseAddress = "";

        public event EventHandler LicenseLoaded;

        private void DeleteExistingLicenseFiles()
        {
            var directoryInfo = new DirectoryInfo(Directory.GetCurrentDirectory());

            var files = directoryInfo.GetFiles("*." + LicenseExtenstion);
            foreach (var item in files)
            {
                item.Delete();
            }
        }

        public DateTime GetExpirationDate()
        {
            return License.Status.Expiration_Date;
        }

        public Dictionary<string, string> GetExtraLicenseInformation()
        {
            // Keys and values are converted with ToString into a new dictionary sized to the entry
            // count.
            var result = new Dictionary<string, string>(License.Status.KeyValueList.Count);
            foreach (var item in License.Status.KeyValueList.Keys)
            {
                result.Add(item.ToString(), License.Status.KeyValueList[item].ToString());
            }
            return result;
        }

        public string GetHardwareId()
        {
            return License.Status.GetHardwareID(true, false, false, false);
        }

        public string GetLicenseExtension()
        {
            return LicenseExtenstion;
        }

        public string GetLicenseFileAddress()
        {
            return _licenseAddress;
        }

        public string GetLicenseServerUrl()
        {
            if (!License.Status.KeyValueList.ContainsKey(LicenseServerUrlKey))
            {
                return string.Empty;
            }

            var url = License.Status.KeyValueList[LicenseServerUrlKey].ToString();
            if (!url.ToLower().Contains("http"))
            {
                url = "http://" + url;
            }
            return url;
        }

        public LicenseStatusEnum GetLicenseStatus()
        {
            switch (GetLicenseType())
            {
                // Unknown and Normal types both map to Restricted.
                case LicenseTypeEnum.Unknown:
                case LicenseTypeEnum.Normal:
                    return LicenseStatusEnum.Restricted;
                case LicenseTypeEnum.Standalone:
                    // Checks run in this order, so Licensed wins over a hardware mismatch, which
                    // wins over expiry; if none holds, the status is Undefined.
                    if (License.Status.Licensed)
                    {
                        return LicenseStatusEnum.Normal;
                    }
                    else if (License.Status.HardwareNotMatched)
                    {
                        return LicenseStatusEnum.HardwareNotMatch;
                    }
                    else if (License.Status.Expired)
                    {
                        return LicenseStatusEnum.LicenseExpired;
                    }

                    return LicenseStatusEnum.Undefined;
                case LicenseTypeEnum.Concurrent:
                    // A concurrent license only needs a server URL entry to be usable here: with
                    // it the status is LoginToLicenseServer, and without it
                    // InvalidConcurrentLicense.
                    if (License.Status.KeyValueList.ContainsKey(LicenseServerUrlKey))
                    {
                        return LicenseStatusEnum.LoginToLicenseServer;
                    }
                    return LicenseStatusEnum.InvalidConcurrentLicense;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public LicenseTypeEnum GetLicenseType()
        {
            // A count of 0 covers a file that loaded without any key/value entries.
            if (string.IsNullOrEmpty(_licenseAddress) || License.Status.KeyValueList.Count is 0)
            {
                return LicenseTypeEnum.Unknown;
            }

            return License.Status.Hardware_Lock_Enabled ? LicenseTypeEnum.Standalone : LicenseTypeEnum.Concurrent;
        }

        public Task ImportLicenseAsync(string licenseFileAddress)
        {
            // The existence check runs before the background work, so a missing file throws from
            // this call directly rather than through the returned task.
            if (!File.Exists(licenseFileAddress))
            {
                throw new FileNotFoundException($"Cannot find the license file in '{licenseFileAddress}'.");
            }

            return Task.Run(() =>
            {
                // Old license files are deleted first so LoadLicense cannot pick an earlier one;
                // the copy keeps the source file name and overwrites a file of the same name.
                DeleteExistingLicenseFiles();
                var destinationFileNameAndAddress = Path.Combine(Directory.GetCurrentDirectory(), Path.GetFileName(licenseFileAddress));
                File.Copy(licenseFileAddress, destinationFileNameAndAddress, true);
            });
        }

        public LicenseStatusEnum LoadLicense()
        {
            var directoryInfo = new DirectoryInfo(Directory.GetCurrentDirectory());
            // When several files exist, the newest by creation time wins; with no file the status
            // stays InvalidLicenseFile.
            var lastFileInfo = directoryInfo.GetFiles("*." + LicenseExtenstion).OrderByDescending(f => f.CreationTimeUtc).FirstOrDefault();
            var licenseStatus = LicenseStatusEnum.InvalidLicenseFile;
            if (lastFileInfo is not null)
            {
                _licenseAddress = lastFileInfo.FullName;

                if (File.Exists(_licenseAddress))
                {
                    License.Status.LoadLicense(_licenseAddress);
                    licenseStatus = GetLicenseStatus();
                }
            }

            // Raised whether or not a file was loaded, so listeners also run after a failed load.
            LicenseLoaded?.Invoke(this, EventArgs.Empty);

            return licenseStatus;
        }
    }
}
