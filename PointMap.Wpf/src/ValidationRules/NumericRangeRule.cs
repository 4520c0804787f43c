/*
 * Validation rule that accepts text parsing to a double within Minimum and Maximum inclusive; the
 * only constructor takes both bounds, so instances are created in code.
 */
using System;
using System.Windows.Controls;

namespace PointMap.Wpf.ValidationRules
{
    class NumericRangeRule : ValidationRule
    {
        #region Properties

        public double Minimum { get; set; }
        public double Maximum { get; set; }

        #endregion

        #region Constructors

        public NumericRangeRule(double min, double max)
        {
            Minimum = min;
            Maximum = max;
        }

        #endregion

        #region Public Methods

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            Double number = 0;

            try
            {
                // Parses with the current culture, not the cultureInfo argument; a null or
                // non-string value throws here and is reported as a parse failure. With bounds 0
                // and 10, "10" passes, "10.5" is out of range and "abc" fails to parse.
                number = Double.Parse((string)value);
            }
            catch (Exception)
            {

                return new ValidationResult(false,
                    String.Format("Unable to parse value '{0}' to a double", value)); // Response to bad data
            }

            if ((number < Minimum) || (number > Maximum))
                return new ValidationResult(false,
                    String.Format("Out of range.")); // Bad data
            else
                return new ValidationResult(true, null);
        }

        #endregion
    }
}
