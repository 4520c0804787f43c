using System;
using System.CodeDom.Compiler;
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
    public class AnnotatedCoachRef
    {
        public string OperatorRef { get; set; }

        public string CoachRef { get; set; }

        public string Name { get; set; }

        public string LongName { get; set; }

        public StopPointsStopPointPlaceLocation Location { get; set; }
    }
}
