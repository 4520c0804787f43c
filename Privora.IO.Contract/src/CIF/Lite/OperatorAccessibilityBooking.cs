/*
 * Serializable booking details for an operator's accessibility services: booking method, URL, note
 * and contact telephone.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class OperatorAccessibilityBooking
    {
        public int Id { get; set; }
        public string WheelchairBookingRequired { get; set; }
        public string BookingMethod { get; set; }
        public string BookingUrl { get; set; }
        public string Note { get; set; }
        public ContactTelephoneNumber ContactTelephoneNumber { get; set; }
    }
}
