/*
 * StringCaseConverter turns the bound value into text and changes its case according to
 * CasingOption. A null value returns Binding.DoNothing, which keeps the target's current value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PointMap.Wpf.Converters
{
    public class StringCaseConverter : IValueConverter
    {
        #region Casing enum

        public enum Casing
        {
            AllUpper,
            AllLower,
            Camel,
            Proper
        }

        #endregion

        #region IValueConverter Members

        public Casing CasingOption { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                string stringValue = value.ToString();
                // Only AllLower and AllUpper change the text; any other option returns the string
                // as is.
                switch (CasingOption)
                {
                    case Casing.AllLower:
                        // ToLower and ToUpper use the current thread culture, not the culture
                        // argument.
                        return stringValue.ToLower();
                    case Casing.AllUpper:
                        return stringValue.ToUpper();
                    default:
                        return stringValue;
                }
            }
            else
                return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
