/*
 * Link variant that adds a coordinate and a text reference for each end of the link, plus a
 * virtual-link value.
 */
using System;
using PrivoraPoint = PointMap.Geometry.PrivoraPoint;

namespace Privora.IO.Contract.GMLRoad
{
    [Serializable]
    public class PathLink : Link
    {
        public PrivoraPoint LinkCoordinateFirstEnd { get; set; }

        public string ReferenceToITNFirstEnd { get; set; }

        public string ReferenceToITNOtherEnd { get; set; }

        public PrivoraPoint LinkCoordinateOtherEnd { get; set; }

        public string VirtualLink { get; set; }
    }
}
