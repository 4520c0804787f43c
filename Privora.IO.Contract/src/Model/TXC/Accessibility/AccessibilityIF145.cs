/*
 * Keeps one accessibility record as raw strings and derives typed views on each read. FloorType
 * parses HighFloor into FloorTypes, three flags parse their text with bool.TryParse, and
 * SuitableFor folds two of those flags into one MobilityNeed.
 */
using System;

namespace Privora.IO.Contract.Model.TXC.Accessibility
{
    public class AccessibilityIF145
    {
        public string VehicleMode { get; set; }

        public string OperatorCode { get; set; }

        public string OperatorName { get; set; }

        public string ServiceNumber { get; set; }

        public string ServiceDescription { get; set; }

        public string RegistrationNumber { get; set; }

        public string WheelchairAccess { get; set; }

        public string HighFloor { get; set; }

        public string AssistanceService { get; set; }

        public string MobilityScooter { get; set; }

        public FloorTypes FloorType
        {
            get
            {
                try
                {
                    // Null text, empty text or text that Enum.Parse rejects all give None, so
                    // reading FloorType never throws.
                    if (!string.IsNullOrEmpty(HighFloor))
                        return (FloorTypes)Enum.Parse(typeof(FloorTypes), HighFloor);
                    return FloorTypes.None;
                }
                catch
                {
                    return FloorTypes.None;
                }
            }
        }

        public bool HasAssistanceService
        {
            get
            {
                bool o;
                // TryParse accepts "true" or "false" in any case and sets o to false on failure,
                // so null or "yes" reads as false.
                bool.TryParse(AssistanceService, out o);
                return o;
            }
        }
        public bool IsWheelchairAccessible
        {
            get
            {
                bool o;
                bool.TryParse(WheelchairAccess, out o);
                return o;
            }
        }

        public bool IsMobilityScooter
        {
            get
            {
                bool o;
                bool.TryParse(MobilityScooter, out o);
                return o ;
            }
        }

        public bool HasSuitableFor => IsWheelchairAccessible || IsMobilityScooter;
        public MobilityNeed SuitableFor
        {
            get
            {
                if (HasSuitableFor)
                {
                    // Wheelchair wins when both flags are true, so WheelchairAccess "True" with
                    // MobilityScooter "true" gives wheelchair.
                    if (IsWheelchairAccessible)
                        return MobilityNeed.wheelchair;
                    if (IsMobilityScooter)
                        return MobilityNeed.mobilityScooter;
                }
                // Reached when neither flag parses as true.
                return MobilityNeed.unknown;
            }
        }
    }
}
