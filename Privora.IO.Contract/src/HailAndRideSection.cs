/*
 * XML-serializable start and end points of a hail-and-ride section, each given as grid type,
 * easting and northing plus longitude and latitude.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Privora.IO.Contract
{
    /// <remarks/>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class HailAndRideSection
    {
        /// <summary>
        /// Every coordinate is kept as a raw string, so no numeric parsing or range check happens
        /// on this type.
        /// </summary>
        public string StartGridType { get; set; }

        public string StartEasting { get; set; }

        public string StartNorthing { get; set; }

        public string StartLon { get; set; }

        public string StartLat { get; set; }

        public string EndGridType { get; set; }

        public string EndEasting { get; set; }

        public string EndNorthing { get; set; }

        public string EndLon { get; set; }

        public string EndLat { get; set; }
    }
}
