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
    public class OffStreetRailAnnotatedRailRef
    {
        public string TiplocRef { get; set; }

        public List<string> CrsRef { get; set; }

        public string StationName { get; set; }

        public StopPointsStopPointPlaceLocation Location { get; set; }
    }
}
