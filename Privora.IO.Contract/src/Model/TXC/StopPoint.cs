using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using Privora.IO.Contract.Model.TXC;

namespace Privora.IO.Contract
{
    /// <summary>
    /// The StopPoints element: stops referred to by code and stops defined in full.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopPoint
    {
        /// <summary>
        /// The StopPoints element mixes two kinds of child. Each list collects its own element name
        /// with no wrapper, so their relative order in the file is not kept.
        /// </summary>
        [XmlElement("AnnotatedStopPointRef")]
        public List<StopPointsAnnotatedStopPointRef> AnnotatedStopPointRef { get; set; }

        /// <summary>
        /// Each entry is one full stop definition; the StopPoint class itself, despite its name, is
        /// only the container.
        /// </summary>
        [XmlElement("StopPoint")]
        public List<StopPointsStopPoint> StopPoints { get; set; }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopPointsAnnotatedStopPointRef
    {
        public string StopPointRef { get; set; }

        public string CommonName { get; set; }

        public string LocalityName { get; set; }

        public string LocalityQualifier { get; set; }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopPointsStopPoint
    {
        /// <summary>
        /// Kept as a string, so the code is held exactly as written.
        /// </summary>
        public string AtcoCode { get; set; }

        public StopPointsStopPointDescriptor Descriptor { get; set; }

        public StopPointsStopPointPlace Place { get; set; }

        public StopClassification StopClassification { get; set; }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopPointsStopPointDescriptor
    {
        public string CommonName { get; set; }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopPointsStopPointPlace
    {
        public StopPointsStopPointPlaceLocation Location { get; set; }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopPointsStopPointPlaceLocation
    {
        /// <summary>
        /// A missing Easting or Northing leaves 0, which cannot be told apart from a real zero.
        /// Text that is not an xs:double makes deserialization fail.
        /// </summary>
        public double Easting { get; set; }

        public double Northing { get; set; }
    }

    /// <summary>The stop classification parts whose content the code does not read.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class MarkedPoint { }

    /// <summary>
    /// An empty class, so only the element's presence is read, as a non-null instance; its children
    /// are skipped.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class UnmarkedPoint { }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class FlexibleZone { }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OnStreetTaxi { }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OnStreetCar { }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OffStreetTelecabine { }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OffStreetMetroAnnotatedMetroRef { }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OffStreetBay
    {
        /// <summary>
        /// Kept as text, so no timing status value is checked when reading.
        /// </summary>
        public string TimingStatus { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OffStreetVariableBay
    {
        public string TimingStatus { get; set; }
    }

    /// <summary>
    /// Accessibility of a stop usage (From/To): mobility and sensory limitations and assistance.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopAccessibility
    {
        /// <summary>
        /// These values stay strings, so unexpected text is kept rather than rejected.
        /// </summary>
        public string MobilityImpairedAccess { get; set; }

        public StopAccessibilityMobilityLimitation MobilityLimitation { get; set; }

        public StopAccessibilitySensoryLimitation SensoryLimitation { get; set; }

        public StopAccessibilityAssistance Assistance { get; set; }

        public string ServicesAtStopAreNormallyAccessible { get; set; }

        public string Note { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopAccessibilityMobilityLimitation
    {
        public string WheelchairAccess { get; set; }

        public string StepFreeAccess { get; set; }

        public string EscalatorFreeAccess { get; set; }

        public string LiftFreeAccess { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopAccessibilitySensoryLimitation
    {
        public string AudibleSignalsAvailable { get; set; }

        public string VisualSignsAvailable { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopAccessibilityAssistance
    {
        public string AssistanceAvailability { get; set; }

        public DayType AssistanceTimes { get; set; }

        public string OperatorRef { get; set; }

        public string InfoUrl { get; set; }
    }
}
