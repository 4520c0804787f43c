/*
 * Road-specific link that adds a nature, a name, a parent feature id, WKT slices, a length and
 * lists of sub-link points.
 */
using System;
using System.Collections.Generic;
using PrivoraPoint=PointMap.Geometry.PrivoraPoint;

namespace Privora.IO.Contract.GMLRoad
{
    [Serializable]
    public class RoadLink : Link
    {
        public RoadNature LinkDescription { get; set; }
        public string ParentFID { get; set; }
        public string Name { get; set; }
        public List<string> SlicesWKT { get; set; }

        public decimal Length { get; set; }

        /// <summary>
        /// SubLinks starts empty, while SlicesWKT stays null until assigned.
        /// </summary>
        public List<List<PrivoraPoint>> SubLinks { get; set; } = new List<List<PrivoraPoint>>();
    }
}
