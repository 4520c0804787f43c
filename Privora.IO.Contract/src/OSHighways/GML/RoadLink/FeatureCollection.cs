using System.Xml.Serialization;

namespace Privora.IO.Contract.OSHighways.GML.RoadLink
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
        public RoadLink RoadLink { get; set; }
    }

    /// <summary>
    /// Same shape as centrelineGeometry in the PathLink namespace, kept as its own type here.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Net)]
    public class centrelineGeometry
    {
        [XmlElement(Namespace = GmlNamespaces.Gml)]
        public LineString LineString { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Highway)]
    public class RoadLinkRoadClassification
    {
        /// <summary>
        /// XmlText maps the element's own text to Value, so the classification stays as unchecked
        /// text.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Highway)]
    public class RoadLinkRouteHierarchy
    {
        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// Directionality is carried as a link reference rather than as text.
    /// </summary>
    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Highway)]
    public class RoadLinkDirectionality : XLinkReference
    {
    }

    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Highway)]
    public class RoadLinkLength
    {
        /// <summary>
        /// The text is parsed as xs:double, so empty or non-numeric text makes deserialization
        /// fail.
        /// </summary>
        [XmlText]
        public double Value { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Highway)]
    public class RoadLinkFormsPartOf : XLinkReference
    {
    }
}
