using System.Xml.Serialization;
using Privora.IO.Contract.OSHighways.GML;

namespace Privora.IO.Contract.Model.GMLRoad.OSHighways.GML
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
        /// <summary>
        /// The member element is in the product namespace; the node inside it is in the highway
        /// namespace.
        /// </summary>
        [XmlElement(Namespace = GmlNamespaces.Highway)]
        public ConnectingNode ConnectingNode { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Highway)]
    public class ConnectingNode
    {
        /// <summary>
        /// Lower-case names match the element names, which XML compares case-sensitively.
        /// </summary>
        public XLinkReference roadLink { get; set; }

        public ConnectingNodeGeometry geometry { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Highway)]
    public class ConnectingNodeGeometry
    {
        /// <summary>
        /// Point is read from the GML namespace, not the highway one.
        /// </summary>
        [XmlElement(Namespace = GmlNamespaces.Gml)]
        public Point Point { get; set; }
    }
}
