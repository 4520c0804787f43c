using System.Xml.Serialization;

namespace Privora.IO.Contract.OSHighways.GML.PathLink
{
    [XmlRoot("FeatureCollection", Namespace = GmlNamespaces.Product, IsNullable = false)]
    public class FeatureCollection
    {
        [XmlElement("featureMember")]
        public FeatureCollectionFeatureMember[] featureMember { get; set; } = new FeatureCollectionFeatureMember[0];
    }

    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Product)]
    public class FeatureCollectionFeatureMember
    {
        [XmlElement(Namespace = GmlNamespaces.Highway)]
        public PathLink PathLink { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Highway)]
    public class PathLink
    {
        /// <summary>
        /// The geometry and nodes are in the Net namespace, although PathLink itself is in Highway.
        /// </summary>
        [XmlElement(Namespace = GmlNamespaces.Net)]
        public centrelineGeometry centrelineGeometry { get; set; }

        [XmlElement(Namespace = GmlNamespaces.Net)]
        public XLinkReference startNode { get; set; }

        [XmlElement(Namespace = GmlNamespaces.Net)]
        public XLinkReference endNode { get; set; }

        /// <summary>
        /// Form = Qualified reads gml:id. XML attributes are unqualified by default, so without it
        /// a plain id attribute would be looked for instead.
        /// </summary>
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Namespace = GmlNamespaces.Gml)]
        public string id { get; set; }
    }

    /// <summary>
    /// Same shape as RoadLink's centrelineGeometry, but a separate type.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Net)]
    public class centrelineGeometry
    {
        [XmlElement(Namespace = GmlNamespaces.Gml)]
        public LineString LineString { get; set; }
    }
}
