using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Privora.IO.Contract.Model.TXC_PTI
{
    [Serializable()]
    [GeneratedCode("xsd", "4.0.30319.1")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class ServicePTI
    {
        private List<OperatingProfile> _operatingProfiles;

        public string ServiceCode { get; set; }

        public string PrivateCode { get; set; }

        [XmlArrayItem("Line", typeof(LinePTI), IsNullable = false)]
        public List<LinePTI> Lines { get; set; }

        [XmlElement("OperatingPeriod")]
        public List<DateRange> OperatingPeriods { get; set; }

        public ServiceVehicleType VehicleType { get; set; }

        [XmlElement("AssistanceService")]
        public AssistanceService AssistanceService { get; set; }

        [XmlElement("ServiceFacilitySet")]
        public ServiceFacilitySet ServiceFacilitySet { get; set; }

        [XmlElement("OperatingProfile")]
        public List<OperatingProfile> OperatingProfiles
        {
            get { return _operatingProfiles; }
            set { _operatingProfiles = value; }
        }

        public string RegisteredOperatorRef { get; set; }

        public string Mode { get; set; }

        public bool PublicUse { get; set; }

        [XmlElement("StandardService")]
        public List<StandardServicePTI> StandardServices { get; set; }

        [XmlElement("JourneyPatternInterchange")]
        public List<JourneyPatternInterchange> JourneyPatternInterchange { get; set; }

        [XmlAttributeAttribute()]
        public string CreationDateTime { get; set; }

        [XmlAttributeAttribute()]
        public string ModificationDateTime { get; set; }

        [XmlAttributeAttribute()]
        public string Modification { get; set; }

        [XmlAttributeAttribute()]
        public string RevisionNumber { get; set; }

        [OnSerializing()]
        void OnSerializing(StreamingContext sc)
        {
            OperatingProfiles = OperatingProfiles != null && OperatingProfiles.Any() ? OperatingProfiles : null;
        }

        public bool HasRightDateFormat()
        {
            if (OperatingPeriods == null || OperatingPeriods.Any() == false) return false;
            return DateTime.TryParse(OperatingPeriods.First().StartDate, out _) && DateTime.TryParse(OperatingPeriods.First().EndDate, out _);
        }

        public bool IsExpired()
        {
            if (OperatingPeriods == null || OperatingPeriods.Any() == false) return true;
            if (string.IsNullOrEmpty(OperatingPeriods.First().EndDate)) return false;
            return DateTime.Parse(OperatingPeriods.First().EndDate).Date < DateTime.Today;
        }
    }
}
