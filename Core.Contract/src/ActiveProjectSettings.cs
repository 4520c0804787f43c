using Core.Contract.Enumeration;

namespace Core.Contract
{
    /// <summary>
    /// Settings of the project that is open.
    /// </summary>
    public static class ActiveProjectSettings
    {
        public static SpeedUnit SpeedUnit { get; set; }
    }
}
