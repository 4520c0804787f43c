namespace Privora.IO.Contract.OSHighways.GML.ConnectionLink
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://namespaces.os.uk/mastermap/highwayNetwork/2.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://namespaces.os.uk/mastermap/highwayNetwork/2.0", IsNullable=false)]
    public class ConnectingLink
    {
        [XmlElement(Namespace = "http://inspire.ec.europa.eu/schemas/net/4.0")]
        public string beginLifespanVersion { get; set; }

        public string fictitious { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.opengis.net/gml/3.2", IsNullable=true)]
        public identifier identifier { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://inspire.ec.europa.eu/schemas/net/4.0")]
        public inspireId inspireId { get; set; }

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://inspire.ec.europa.eu/schemas/net/4.0")]
        public inNetwork inNetwork { get; set; }

        [System.Xml.Serialization.XmlElement("reasonForChange", IsNullable=true)]
        public ConnectingLinkReasonForChange[] reasonForChange { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("geometry")]
        public ConnectingLinkGeometry[] geometry { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("pathNode")]
        public ConnectingLinkPathNode[] pathNode { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("connectingNode")]
        public ConnectingLinkConnectingNode[] connectingNode { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Namespace="http://www.opengis.net/gml/3.2")]
        public string id { get; set; }
    }
}
