using System.Xml.Serialization;

namespace Privora.IO.Contract.OSHighways.GML
{
    // GML 3.2 and xlink parts shared by the OS MasterMap Highways Network feature classes
    // (namespaces as in the published schema: os product 1.0, highwayNetwork 2.0,
    // routingAndAssetManagement 2.1, INSPIRE net 4.0, GML 3.2).
    public static class GmlNamespaces
    {
        public const string Product = "http://namespaces.os.uk/product/1.0";
        public const string Highway = "http://namespaces.os.uk/mastermap/highwayNetwork/2.0";
        public const string Rami = "http://namespaces.os.uk/mastermap/routingAndAssetManagement/2.1";
        public const string Net = "http://inspire.ec.europa.eu/schemas/net/4.0";
        public const string Gml = "http://www.opengis.net/gml/3.2";
        public const string XLink = "http://www.w3.org/1999/xlink";
    }

    [XmlType(Namespace = GmlNamespaces.Gml)]
    public class LineString
    {
        [XmlElement("posList")]
        public posList[] posList { get; set; }
    }

    [XmlType(Namespace = GmlNamespaces.Gml)]
    public class posList
    {
        [XmlAttribute]
        public string srsDimension { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    [XmlType(Namespace = GmlNamespaces.Gml)]
    public class Point
    {
        public pos pos { get; set; }
    }

    [XmlType(Namespace = GmlNamespaces.Gml)]
    public class pos
    {
        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>An xlink reference (href, title) to another feature or a code list entry.</summary>
    public class XLinkReference
    {
        [XmlAttribute(Namespace = GmlNamespaces.XLink)]
        public string href { get; set; }

        [XmlAttribute(Namespace = GmlNamespaces.XLink)]
        public string title { get; set; }
    }
}
