using System;
using System.Collections.Generic;

namespace Core.Contract.LicenseCenter.ConcurrentLicense.Response
{
    public class ClientLicenseInfoResponse
    {
        /// <summary>
        /// Nullable, so a response may carry no expiry date.
        /// </summary>
        public DateTime? ExpireDate { get; set; }

        public Dictionary<string, string> ServerLicenseInformation { get; set; }
    }
}
