/*
 * Converter that negates a boolean in both directions by parsing the value's text, so "True" and
 * "false" strings work as well as bools; a value that does not parse, such as "1", yields false
 * rather than an inverted result.
 */
using System;

using System.Windows;
using System.Windows.Data;

namespace PointMap.Wpf.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (Boolean.TryParse(value.ToString(), out bool result))
            {
                return !result;
            }

            return false;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (Boolean.TryParse(value.ToString(), out bool result))
            {
                return !result;
            }

            return false;
        }
    }
}
