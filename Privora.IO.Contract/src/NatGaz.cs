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
    public class NatGaz
    {
        /// <remarks/>
        public string ID { get; set; }

        /// <remarks/>
        public string Locality { get; set; }

        /// <remarks/>
        public string ParentLocality { get; set; }

        /// <remarks/>
        public string GrandparentLocality { get; set; }
    }
}
