using System.Xml.Serialization;

namespace Privora.IO.Contract.OSHighways.GML.TurnRestriction
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://namespaces.os.uk/mastermap/routingAndAssetManagement/2.1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://namespaces.os.uk/mastermap/routingAndAssetManagement/2.1", IsNullable = false)]
    public partial class TurnRestriction
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("networkRef", Namespace = "http://inspire.ec.europa.eu/schemas/net/4.0", IsNullable = true)]
        public NetworkRef[] NetworkRefs { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("restriction", IsNullable = true)]
        public TurnRestrictionRestriction restriction { get; set; }

    }
}
