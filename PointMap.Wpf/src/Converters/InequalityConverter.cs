/*
 * Converter that reports whether the bound value differs from the converter parameter, as a bool
 * or as Visible/Collapsed, and whose ConvertBack writes the parameter to the source only when the
 * target reports false.
 */
using System;

using System.Windows.Data;
using System.Windows;

namespace PointMap.Wpf.Converters
{
    public class InequalityConverter : IValueConverter
    {
        public enum ReturnTypes { Boolean, Visibility }
        public ReturnTypes ReturnType { get; set; }

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            bool notEquals = false;

            // Only the parameter's type is checked: a string parameter compares both ToString
            // texts ordinally and case-sensitively, and anything else uses
            // parameter.Equals(value). A null parameter, or a null value with a string parameter,
            // throws.
            if (parameter is string)
            {
                notEquals = !(parameter.ToString().Equals(value.ToString()));
            }
            else
            {
                notEquals = !(parameter.Equals(value));
            }

            if (notEquals)
            {
                switch (ReturnType)
                {
                    case ReturnTypes.Boolean:
                        return true;

                    case ReturnTypes.Visibility:
                        return Visibility.Visible;
                }
            }
            else
            {
                switch (ReturnType)
                {
                    case ReturnTypes.Boolean:
                        return false;

                    case ReturnTypes.Visibility:
                        return Visibility.Collapsed;
                }
            }

            // Reached only for a ReturnType outside the two named members.
            return Binding.DoNothing;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return ((bool)value) ? Binding.DoNothing : parameter;
        }
    }
}
