using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Privora.IO.Contract.Model.TXC_PTI
{
    [Serializable()]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OperatorPTI
    {
        [XmlElement("Operator")]
        public List<OperatorOperatorPTI> Operators { get; set; }

        [OnSerializing()]
        void OnSerializing(StreamingContext sc)
        {
            Operators = Operators != null && Operators.Any() ? Operators : null;
        }
    }
}
