using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Privora.IO.Contract.Model.TXC_PTI
{
    [Serializable()]
    [GeneratedCode("xsd", "4.0.30319.1")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class RoutePTI : Route
    {
        [XmlAttributeAttribute()]
        public string CreationDateTime { get; set; }

        [XmlAttributeAttribute()]
        public string ModificationDateTime { get; set; }

        [XmlAttributeAttribute()]
        public string Modification { get; set; }

        [XmlAttributeAttribute()]
        public string RevisionNumber { get; set; }
    }
}
