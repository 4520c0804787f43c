using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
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
    public class StandardServicePTI : Privora.IO.Contract.Model.TXC.StandardServiceBase
    {
        [XmlElement("JourneyPattern")]
        public List<JourneyPatternPTI> JourneyPatterns { get; set; }
    }
}
