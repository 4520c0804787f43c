/*
 * Maps TransXChange route data to XML-serializable classes in the TransXChange namespace. A Route
 * points to sections through RouteSectionRef text values, a RouteSection holds its RouteLinks, and
 * each RouteLink carries From and To lists plus a distance. Text-only elements expose their
 * content through a single Value property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Privora.IO.Contract
{
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class Route
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        public string PrivateCode { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Each repeated RouteSectionRef element becomes one list item directly under Route, with
        /// no wrapping collection element.
        /// </summary>
        [XmlElement("RouteSectionRef")]
        public List<RouteSectionRef> RouteSectionRefs { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class RouteSectionRef
    {
        /// <summary>
        /// The element's text content is read into Value as it stands.
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class RouteSection
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("RouteLink")]
        public List<RouteLink> RouteLinks { get; set; }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class RouteLink
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlElement("From")]
        public List<From> Froms { get; set; }

        [XmlElement("To")]
        public List<To> Tos { get; set; }

        /// <summary>
        /// Distance is kept as the raw string, so it is not parsed as a number here.
        /// </summary>
        public string Distance { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class JourneyPatternSectionRefs
    {
        [XmlText]
        public string Value { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class ShortWorking
    {
        public string JourneyPatternTimingLinkRef { get; set; }
    }
}
