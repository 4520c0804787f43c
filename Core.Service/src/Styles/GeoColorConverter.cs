using System.Windows.Media;
using ThinkGeo.Core;

namespace Core.Service.Styles
{
    public static class GeoColorConverter
    {
        /// <summary>
        /// A map colour from a colour name ("Red") or #RRGGBB / #AARRGGBB text.
        /// </summary>
        public static GeoColor FromColorString(string color)
        {
            var value = (Color)ColorConverter.ConvertFromString(color);
            return new GeoColor(value.A, value.R, value.G, value.B);
        }
    }
}
