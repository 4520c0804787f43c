using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;


namespace Privora.IO.Contract
{
    /// <remarks/>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class StopGroups
    {
        /// <remarks/>
        [XmlElement("GroupID", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string GroupID { get; set; }

        /// <remarks/>
        [XmlElement("StopGroup", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public List<StopGroup> StopGroup { get; set; }
    }
}
