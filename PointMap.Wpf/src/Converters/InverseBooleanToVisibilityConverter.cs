using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace PointMap.Wpf.Converters
{
    /// <summary>
    /// Shows an element when the bound value is false and collapses it when the value is true.
    /// </summary>
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a bool to a visibility
        /// </summary>
        /// <param name="value">A boolean value</param>
        /// <returns>A Visibility value (Visible or Collapsed)</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a bool, null included, counts as false, so the element is
            // shown.
            bool bValue = false;
            if (value is bool)
            {
                bValue = (bool)value;
            }
            return (!bValue) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Converts a Visibility back to a bool
        /// </summary>
        /// <param name="value">A Visibility enum value</param>
        /// <returns>A boolean value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visible maps back to true. A non-null parameter must be a bool, and true flips
            // the result.
            bool result = ((value is Visibility) && ((Visibility)value) == Visibility.Visible);
            if (parameter != null)
                if ((bool)parameter)
                    result = !result;
            return result;
        }

        #endregion
    }
}
