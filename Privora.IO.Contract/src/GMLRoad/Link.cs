/*
 * Common serializable shape shared by road and path links: ids, a numeric code, the vertex list,
 * the road type, and the restrictions, directed nodes and directed links attached to the link.
 */
using System;
using System.Collections.Generic;
using PrivoraPoint=PointMap.Geometry.PrivoraPoint;

namespace Privora.IO.Contract.GMLRoad
{
    [Serializable]
    public class Link
    {
        public int Code { get; set; }
        public string RoadLinkId { get; set; }
        public string USRN { get; set; }
        public List<PrivoraPoint> Vertices { get; set; }
        public RoadTypes Type { get; set; }
        public List<LinkRestriction> Restrictions { get; set; }
        public List<DirectedNode> DirectedNodes { get; set; }
        public List<DirectedLink> DirectedLinks { get; set; }

        public Link()
        {
            // Only Restrictions starts as an empty list, so readers can append restrictions
            // without a null check. Vertices, DirectedNodes and DirectedLinks stay null until
            // something assigns them.
            Restrictions = new List<LinkRestriction>();
        }
    }
}
