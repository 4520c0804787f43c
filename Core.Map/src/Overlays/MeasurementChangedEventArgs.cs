using System;
using System.Windows;

namespace Core.Map.Overlays
{
    public class MeasurementChangedEventArgs : EventArgs
    {
        public MeasurementChangedEventArgs(double amount, MeasurementType measurementType)
        {
            MetersAmount = amount;
            MeasurementType = measurementType;
        }

        /// <summary>
        /// Set by the raiser after construction. It is not filled from the amount.
        /// </summary>
        public Size BoundingBox { get; set; }
        public double MetersAmount { get; private set; }

        public MeasurementType MeasurementType { get; private set; }

        /// <summary>
        /// Without convert the amount stays in m or m². With convert, lengths over 1000 m switch to
        /// km and areas over 1,000,000 m² to km². The n0 format drops decimals, so 12,345 m becomes "12 km".
        /// </summary>
        public string ToMetricString(bool convert = true)
        {
            if (!convert)
            {
                return string.Format("{0:n0}", Math.Round(MetersAmount, 2)) + (MeasurementType == MeasurementType.Area ? " m²" : " m");
            }

            if (MetersAmount > (MeasurementType == MeasurementType.Area ? 1000000 : 1000))
                return MeasurementType == MeasurementType.Area
                    ? string.Format("{0:n0}", Math.Round(MetersAmount / 1000000, 2)) + " km²"
                    : string.Format("{0:n0}", Math.Round(MetersAmount / 1000, 2)) + " km";
            return string.Format("{0:n0}", Math.Round(MetersAmount, 2)) + (MeasurementType == MeasurementType.Area ? " m²" : " m");
        }

        public string ToImperialString(bool convert)
        {
            // The amount is converted to feet (square feet for areas). 2000 m gives 6561.68 ft, which is over 5280, so
            // convert shows "1 mi".
            var isArea = MeasurementType == MeasurementType.Area;
            var feetAmount = isArea ? MetersAmount * 3.2808399 * 3.2808399 : MetersAmount * 3.2808399;
            var mileFeet = isArea ? 5280.0 * 5280.0 : 5280.0;
            if (convert && feetAmount > mileFeet)
                return string.Format("{0:n0}", Math.Round(feetAmount / mileFeet, 2)) + (isArea ? " mi²" : " mi");
            return string.Format("{0:n0}", Math.Round(feetAmount, 2)) + (isArea ? " ft²" : " ft");
        }
    }
}
