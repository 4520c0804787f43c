/*
 * Holds booking-related accessibility values as raw strings, with boolean views that re-parse them
 * through bool.TryParse on every read.
 */
namespace Privora.IO.Contract.Model.TXC.Accessibility
{
    public class AccessibilityIF156
    {
        public string LanronorOperatorCode { get; set; }
        public string ServiceNumber { get; set; }
        public string WheelchairBooking { get; set; }

        public string AssistanceServiceBooking { get; set; }

        public string BookingPhoneNumber { get; set; }

        public string BookingLineURL { get; set; }

        public string VehicleMode { get; set; }

        public bool HasAssistanceNeeded
        {
            get
            {
                bool o;
                // Any text other than "true" or "false" in any case, including null, gives false.
                bool.TryParse(AssistanceServiceBooking, out o);
                return o;
            }
        }

        /// <summary>
        /// Always unknown, whatever the stored fields hold.
        /// </summary>
        public AssistanceNeeded AssistanceNeeded => AssistanceNeeded.unknown;

        public bool IsWheelchairBooking
        {
            get
            {
                bool o;
                bool.TryParse(WheelchairBooking, out o);
                return o;
            }
        }
    }
}
