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
    [XmlRoot("Area")]
    public class NaPTANArea
    {
        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string AreaID { get; set; }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string AreaName { get; set; }

        /// <remarks/>
        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Stop", typeof(AreaNaPTANStop), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public List<AreaNaPTANStop> Stops { get; set; }

        /// <remarks/>
        [XmlElement("StopGroups")]
        public StopGroups StopGroups { get; set; }

        /// <remarks/>
        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("GroupInGroup", typeof(GroupInGroup), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public List<GroupInGroup> GroupInGroups { get; set; }

    }
}
