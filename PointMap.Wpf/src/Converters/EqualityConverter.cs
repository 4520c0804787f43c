/*
 * Converter that compares the bound value with the converter parameter and reports the match as a
 * bool or as Visible/Collapsed; ConvertBack hands the parameter back to the source when the target
 * reports true.
 */
using System;

using System.Windows.Data;
using System.Windows;

namespace PointMap.Wpf.Converters
{
    public class EqualityConverter : IValueConverter
    {
        public bool IsCaseSensitive { get; set; } = true;

        public enum ReturnTypes { Boolean, Visibility }
        public ReturnTypes ReturnType { get; set; }

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                throw new InvalidOperationException();

            bool equals = false;

            // When either side is a string, both are compared by their ToString text, so an enum
            // value Edit matches the XAML parameter "edit" once IsCaseSensitive is false;
            // otherwise object Equals is used, so a boxed 1 and 1L differ.
            if (parameter is string || value is string)
            {
                equals = parameter.ToString().Equals(
                    value.ToString(),
                    IsCaseSensitive ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase);
            }
            else
            {
                equals = parameter.Equals(value);
            }

            switch (ReturnType)
            {
                case ReturnTypes.Boolean:
                    return equals;

                case ReturnTypes.Visibility:
                    return equals ? Visibility.Visible : Visibility.Collapsed;

                default:
                    return Binding.DoNothing;
            }
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            return ((bool)value) ? parameter : Binding.DoNothing;
        }
    }
}
