/*
 * Multi-value binding converter that folds several inputs into one flag: each value goes through
 * System.Convert.ToBoolean, the parameter picks AND or OR, and ReturnType decides whether the flag
 * comes back as a bool or as Visible/Collapsed. Conversion runs one way only.
 */
using System;
using System.Linq;

using System.Windows.Data;
using System.Windows;

namespace PointMap.Wpf.Converters
{
    public class BooleanSummaryConverter : IMultiValueConverter
    {
        #region Properties

        public enum ReturnTypes { Boolean, Visibility }
        public ReturnTypes ReturnType { get; set; }

        #endregion

        public Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try 
            {
                // A parameter equal to "and" in any letter case gives All, and anything else gives
                // Any; with no values All yields true and Any yields false. A null parameter, or a
                // value Convert.ToBoolean cannot handle such as the string "yes", throws and lands
                // in the catch.
                var result = parameter.ToString().ToLower() == "and"
                    ? values.All(System.Convert.ToBoolean)
                    : values.Any(System.Convert.ToBoolean);

                if (result)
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
            }
            catch 
            {
                return Binding.DoNothing;
            }

            return Binding.DoNothing;
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
