using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Privora.IO.Contract.Model.TXC_PTI
{
    /// <summary>A point of a route link's track.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class TrackLocation
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Written in declaration order, Longitude before Latitude; reordering these properties
        /// changes the output.
        /// </summary>
        public double Longitude { get; set; }

        public double Latitude { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OperatorOperatorPTI
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// The date-times and revision stay as text, so their format is neither checked nor changed
        /// on a round trip.
        /// </summary>
        [XmlAttribute]
        public string CreationDateTime { get; set; }

        [XmlAttribute]
        public string ModificationDateTime { get; set; }

        [XmlAttribute]
        public string Modification { get; set; }

        [XmlAttribute]
        public string RevisionNumber { get; set; }

        public string NationalOperatorCode { get; set; }

        public string OperatorCode { get; set; }

        public string OperatorShortName { get; set; }

        public string OperatorNameOnLicence { get; set; }

        public string LicenceNumber { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class LinePTI
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        public string LineName { get; set; }

        /// <summary>
        /// Uses the TXC OutboundDescription from the enclosing namespace, so both models share that
        /// element's shape.
        /// </summary>
        public OutboundDescription OutboundDescription { get; set; }

        public InboundDescription InboundDescription { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class RouteSectionPTI
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Repeated RouteLink elements sit directly under the section, with no wrapper.
        /// </summary>
        [XmlElement("RouteLink")]
        public List<RouteLinkPTI> RouteLinks { get; set; }
    }
}
