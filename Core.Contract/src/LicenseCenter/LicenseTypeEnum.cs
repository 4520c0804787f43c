namespace Core.Contract.LicenseCenter
{
    public enum LicenseTypeEnum
    {
        /// <summary>
        /// Unknown is first, so it is the value of an unset field.
        /// </summary>
        Unknown,
        Normal,
        Standalone,
        Concurrent
    }
}
