using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Privora.IO.Contract
{
    /// <summary>
    /// An anonymous type in the TransXChange namespace. Each child element is named after its
    /// property, so renaming a property changes what is read and written.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OperatorOperator
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        public string NationalOperatorCode { get; set; }

        public string OperatorCode { get; set; }

        public string OperatorShortName { get; set; }

        public string OperatorNameOnLicence { get; set; }

        /// <summary>
        /// Repeated AccessibilityBooking elements sit directly under the operator, with no wrapping
        /// element around them.
        /// </summary>
        [XmlElement("AccessibilityBooking")]
        public List<AccessibilityBooking> AccessibilityBookings { get; set; }
    }

    /// <summary>A licensed operator; Operator.AllOperators keeps it with the other operators.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OperatorLicensedOperator : OperatorOperator
    {
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class AccessibilityBooking
    {
        public string WheelchairBookingRequired { get; set; }

        public string BookingMethod { get; set; }

        public string BookingUrl { get; set; }

        public ContactTelephoneNumber ContactTelephoneNumber { get; set; }

        public string Note { get; set; }
    }
}
