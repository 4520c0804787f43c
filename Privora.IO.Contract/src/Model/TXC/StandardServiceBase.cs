using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Privora.IO.Contract.Model.TXC
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StandardServiceBase
    {
        /// <remarks/>
        public string Origin { get; set; }
        /// <remarks/>
        public string Destination { get; set; }
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Via", typeof(string), IsNullable = true)]
        public string[] Vias { get; set; }

        [OnSerializing]
        void OnSerializing(StreamingContext sc)
        {
            Destination = string.IsNullOrEmpty(Destination) ? null : Destination;
            Origin = string.IsNullOrEmpty(Origin) ? null : Origin;
        }
    }
}
