namespace Core.Contract.Helpers
{
    public static class SpeedUnitHelper
    {
        public const double KilometresPerMile = 1.609344;

        public static double ConvertKphToMph(double kph) => kph / KilometresPerMile;
    }

    public static class ObjectExtensions
    {
        /// <summary>
        /// The value's text, or an empty string for null.
        /// </summary>
        public static string ToNullSafeString(this object value) => value?.ToString() ?? string.Empty;
    }
}
