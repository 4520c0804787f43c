using System.Xml.Schema;
using System.Xml.Serialization;

namespace Privora.IO.Contract.OSHighways.GML.RoadLink
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://namespaces.os.uk/mastermap/highwayNetwork/2.0")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://namespaces.os.uk/mastermap/highwayNetwork/2.0", IsNullable = false)]
    public partial class RoadLink
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace = "http://inspire.ec.europa.eu/schemas/net/4.0")]
        public centrelineGeometry centrelineGeometry { get; set; }

        /// <remarks/>
        public string formOfWay { get; set; }

        /// <remarks/>
        public string roadName { get; set; }

        /// <remarks/>
        public string startGradeSeparation { get; set; }

        /// <remarks/>
        public string endGradeSeparation { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("roadClassification", IsNullable = true)]
        public RoadLinkRoadClassification[] roadClassification { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("routeHierarchy", IsNullable = true)]
        public RoadLinkRouteHierarchy[] routeHierarchy { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("directionality")]
        public RoadLinkDirectionality[] directionality { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("length", IsNullable = true)]
        public RoadLinkLength[] length { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("formsPartOf")]
        public RoadLinkFormsPartOf[] formsPartOf { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = "http://www.opengis.net/gml/3.2")]
        public string id { get; set; }
    }
}
