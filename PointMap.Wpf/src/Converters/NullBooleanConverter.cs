/*
 * NullBooleanConverter maps a value to true when it is non-null and false when it is null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PointMap.Wpf.Converters
{
    public class NullBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
                return true;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((bool)value)
                return value;
            // A false value returns DoNothing, so the binding source is left as it was.
            return Binding.DoNothing;
        }
    }
}
