/*
 * XML-serializable pair that links a parent stop group's ID to a child group's ID, as listed under
 * NaPTANArea.GroupInGroups.
 */
using System;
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
    public class GroupInGroup
    {


        /// <remarks/>
        public string ParentID { get; set; }

        public string ChildID { get; set; }
    }
}
