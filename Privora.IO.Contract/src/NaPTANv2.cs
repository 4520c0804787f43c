using System;
using System.Xml.Serialization;


namespace Privora.IO.Contract
{
    /// <remarks/>
    [Serializable]
    [XmlRoot("NaPTAN")]
    public class NaPTANv2
    {
        /// <remarks/>
        [XmlElement("Area", typeof(NaPTANArea), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object[] Items { get; set; }
        
    }
}
