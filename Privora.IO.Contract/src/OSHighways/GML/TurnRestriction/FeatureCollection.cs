using System.Xml.Serialization;

namespace Privora.IO.Contract.OSHighways.GML.TurnRestriction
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
        /// Unlike the other feature collections, the member here is in the Rami namespace.
        /// </summary>
        [XmlElement(Namespace = GmlNamespaces.Rami)]
        public TurnRestriction TurnRestriction { get; set; }
    }

    [XmlType(Namespace = GmlNamespaces.Net)]
    public class NetworkRef
    {
        public LinkReference LinkReference { get; set; }
    }

    [XmlType(Namespace = GmlNamespaces.Net)]
    public class LinkReference
    {
        public XLinkReference element { get; set; }

        public XLinkReference applicableDirection { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = GmlNamespaces.Rami)]
    public class TurnRestrictionRestriction
    {
        /// <summary>
        /// The restriction is kept as the element's text, unchecked.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }
}
