namespace Core.Contract.LicenseCenter
{
    public enum LicenseStatusEnum
    {
        Unknown,
        Undefined,
        Normal,
        Restricted,
        LicenseExpired,
        HardwareNotMatch,
        InvalidLicenseFile,
        InvalidConcurrentLicense,
        LoginToLicenseServer,
        /// <summary>
        /// A licence file that is good for a login to the licence server: the state that
        /// LicenseManager reports as LoginToLicenseServer.
        /// </summary>
        Valid = LoginToLicenseServer,
        InvalidLicenseServerUser,
        ErrorInClientActivation,
        ErrorInLicenseServer,
        LicenseServerConnectionLost
    }
}
