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
    public class OffStreetMetro
    {
        public string Entrance { get; set; }

        public string AccessArea { get; set; }

        public string Platform { get; set; }

        [XmlElement("AnnotatedMetroRef")]
        public OffStreetMetroAnnotatedMetroRef AnnotatedMetroRef { get; set; }
    }
}
