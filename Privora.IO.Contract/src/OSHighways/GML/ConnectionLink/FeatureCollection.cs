using System.Xml.Serialization;

namespace Privora.IO.Contract.OSHighways.GML.ConnectionLink
{
    /// <summary>
    /// Has the same root as the FeatureCollection classes in the sibling namespaces, so only the
    /// type the serializer is built for decides which feature member is read.
    /// </summary>
    [XmlRoot("FeatureCollection", Namespace = GmlNamespaces.Product, IsNullable = false)]
    public class FeatureCollection
    {
        /// <summary>
        /// A new instance starts with an empty array, not null.
        /// </summary>
        [XmlElement("featureMember")]
        public FeatureCollectionFeatureMember[] featureMember { get; set; } = new FeatureCollectionFeatureMember[0];
    }

    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Product)]
    public class FeatureCollectionFeatureMember
    {
        /// <summary>
        /// The feature element is in the Highway namespace, while its featureMember wrapper is in
        /// Product.
        /// </summary>
        [XmlElement(Namespace = GmlNamespaces.Highway)]
        public ConnectingLink ConnectingLink { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Highway)]
    public class ConnectingLinkGeometry
    {
        [XmlElement(Namespace = GmlNamespaces.Gml)]
        public LineString LineString { get; set; }
    }

    // Read past but not used.
    [XmlType(Namespace = GmlNamespaces.Gml)]
    public class identifier { }

    [XmlType(Namespace = GmlNamespaces.Net)]
    public class inspireId { }

    [XmlType(Namespace = GmlNamespaces.Net)]
    public class inNetwork { }

    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Highway)]
    public class ConnectingLinkReasonForChange { }

    /// <summary>
    /// Only the link reference is kept; the node's own content is not modelled.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Highway)]
    public class ConnectingLinkPathNode : XLinkReference { }

    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Highway)]
    public class ConnectingLinkConnectingNode : XLinkReference { }
}
