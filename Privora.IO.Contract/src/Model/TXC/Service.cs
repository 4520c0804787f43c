using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using Privora.IO.Contract.Model.TXC;

namespace Privora.IO.Contract
{
    /// <summary>
    /// The lookup dictionaries below are built from the lists on first read and then kept. Read
    /// them only after the lists are filled and will not change again.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class Service
    {
        /// <summary>
        /// Null until LinesDictionary is first read. Nothing clears it, so later changes to Lines
        /// do not show in the dictionary.
        /// </summary>
        private Dictionary<string, Line> _linesDictionary;

        public string ServiceCode { get; set; }

        public string PrivateCode { get; set; }

        /// <summary>
        /// Lines is read from a wrapping Lines element, with one Line child per entry.
        /// </summary>
        [XmlArrayItem("Line", typeof(Line), IsNullable = false)]
        public List<Line> Lines { get; set; }

        /// <summary>
        /// These lists, unlike Lines, read repeated elements straight under Service, with no
        /// wrapping element.
        /// </summary>
        [XmlElement("OperatingPeriod")]
        public List<DateRange> OperatingPeriods { get; set; }

        [XmlElement("OperatingProfile")]
        public List<OperatingProfile> OperatingProfiles { get; set; }

        public string RegisteredOperatorRef { get; set; }

        [XmlElement("StopRequirements")]
        public List<StopRequirement> StopRequirements { get; set; }

        public string Mode { get; set; }

        public string Description { get; set; }

        public ServiceVehicleType VehicleType { get; set; }

        public AssistanceService AssistanceService { get; set; }

        public ServiceFacilitySet ServiceFacilitySet { get; set; }

        [XmlElement("StandardService")]
        public List<StandardService> StandardServices { get; set; }

        [XmlElement("JourneyPatternInterchange")]
        public List<JourneyPatternInterchange> JourneyPatternInterchange { get; set; }

        /// <summary>
        /// Not serialized; it is derived from Lines and keyed by Line.Id.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, Line> LinesDictionary
        {
            get
            {
                // DistinctBy keeps the first Line for each Id, so a repeated id does not make
                // ToDictionary throw. A null Lines or a null Id does throw, and the field then
                // stays null, so the next read tries again.
                return _linesDictionary ?? (_linesDictionary = Lines.DistinctBy(l => l.Id).ToDictionary(l => l.Id, l => l));
            }
        }
    }

    /// <summary>
    /// Its id attribute is the key in Service.LinesDictionary.
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class Line
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        public string LineName { get; set; }

        public OutboundDescription OutboundDescription { get; set; }

        public InboundDescription InboundDescription { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OutboundDescription
    {
        public string Origin { get; set; }

        public string Destination { get; set; }

        public string Description { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class InboundDescription
    {
        public string Origin { get; set; }

        public string Destination { get; set; }

        public string Description { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopRequirement
    {
        public string NoNewStopsRequired { get; set; }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StandardService : StandardServiceBase
    {
        /// <summary>
        /// Cached like Service's lines: built on first read and never rebuilt.
        /// </summary>
        private Dictionary<string, JourneyPattern> _journeyPatternsDic;

        [XmlElement("JourneyPattern")]
        public List<JourneyPattern> JourneyPatterns { get; set; }

        [XmlIgnore]
        public Dictionary<string, JourneyPattern> JourneyPatternsDic
        {
            get
            {
                // The first JourneyPattern for each Id wins. A null JourneyPatterns list or a null
                // Id throws and leaves the cache unset.
                return _journeyPatternsDic ?? (_journeyPatternsDic = JourneyPatterns.DistinctBy(j => j.Id).ToDictionary(j => j.Id, j => j));
            }
        }
    }

    /// <summary>The vehicle type of a service, with its equipment.</summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class ServiceVehicleType
    {
        public string VehicleTypeCode { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Kept as a string, so whatever text the file holds is read as written. A bool property
        /// would accept only true, false, 1 or 0, and any other text would make deserialization
        /// fail.
        /// </summary>
        public string WheelchairAccessible { get; set; }

        public VehicleEquipment VehicleEquipment { get; set; }
    }

    /// <summary>The vehicle type of an Operational block.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class VehicleType
    {
        public string VehicleTypeCode { get; set; }

        public string Description { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class VehicleEquipment
    {
        public VehiclePassengerInfoEquipment PassengerInfoEquipment { get; set; }

        public AccessVehicleEquipment AccessVehicleEquipment { get; set; }

        public WheelchairVehicleEquipment WheelchairVehicleEquipment { get; set; }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class AccessVehicleEquipment
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// As with WheelchairAccessible, these values stay as text, the measurements included, so
        /// no unit or number format is checked on reading.
        /// </summary>
        public string LowFloor { get; set; }

        public string Hoist { get; set; }

        public string HoistOperatingRadius { get; set; }

        public string Ramp { get; set; }

        public string RampBearingCapacity { get; set; }

        public string NumberOfSteps { get; set; }

        public string BoardingHeight { get; set; }

        public string GapToPlatform { get; set; }

        public string WidthOfAccessArea { get; set; }

        public string HeightOfAccessArea { get; set; }

        public string AutomaticDoors { get; set; }

        public string SuitableFor { get; set; }

        public string AssistanceNeeded { get; set; }

        public string AssistedBoardingLocation { get; set; }

        public string GuideDogsAllowed { get; set; }

        public string Name { get; set; }

        public DayType Availability { get; set; }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class ServiceFacilitySet
    {
        /// <summary>
        /// Read from the id attribute; the facility lists below stay as raw strings.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        public string AccommodationFacilityList { get; set; }

        public string CateringFacilityList { get; set; }

        public string FareClasses { get; set; }

        public string LuggageCarriageFacilityList { get; set; }

        public string NuisanceFacilityList { get; set; }

        public string PassengerCommsFacilityList { get; set; }

        public string ReservationFacilityList { get; set; }

        public string SanitaryFacilityList { get; set; }
    }
}
