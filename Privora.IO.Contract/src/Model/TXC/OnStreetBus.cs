using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Privora.IO.Contract.Model.TXC
{
    [Serializable()]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OnStreetBus
    {
        public string BusStopType { get; set; }

        public string TimingStatus { get; set; }

        [XmlElement("AnnotatedCoachRef")]
        public List<AnnotatedCoachRef> AnnotatedCoachRef { get; set; }

        public MarkedPoint MarkedPoint { get; set; }

        public UnmarkedPoint UnmarkedPoint { get; set; }

        public HailAndRideSection HailAndRideSection { get; set; }

        public FlexibleZone FlexibleZone { get; set; }
    }
}
