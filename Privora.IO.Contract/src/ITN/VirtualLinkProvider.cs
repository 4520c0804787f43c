using Privora.IO.Contract.GMLRoad;
using PointMap.Geometry;

namespace Privora.IO.Contract.ITN
{
    /// <summary>
    /// Joins a path end to a road: the point is snapped to the nearest place on the road's line,
    /// that place becomes a vertex of the road, and the virtual link runs from the point to it.
    /// </summary>
    public class VirtualLinkProvider : IVirtualLinkProvider
    {
        /// <summary>
        /// Adds a vertex to road.Vertices in place. Returns null for a road without vertices.
        /// </summary>
        public PathLink AddVirtualLinks(RoadLink road, PrivoraPoint pointToSnap, string virtualRoadId)
        {
            if (road.Vertices == null || road.Vertices.Count == 0) return null;

            // Starts at the first vertex; insertAt stays -1 when no segment gives a nearer point,
            // as with a single-vertex road.
            var snapped = road.Vertices[0];
            var insertAt = -1;
            for (var i = 0; i + 1 < road.Vertices.Count; i++)
            {
                var candidate = Project(road.Vertices[i], road.Vertices[i + 1], pointToSnap);
                // Strict < keeps the earliest segment on a tie.
                if (candidate.Distance(pointToSnap) < snapped.Distance(pointToSnap))
                {
                    snapped = candidate;
                    insertAt = i + 1;
                }
            }

            // Inserts only when the snapped point lies inside its segment. This way an end vertex
            // is never added twice.
            if (insertAt > 0 && !snapped.HasSameCoordinationWith(road.Vertices[insertAt - 1]) &&
                !snapped.HasSameCoordinationWith(road.Vertices[insertAt]))
                road.Vertices.Insert(insertAt, snapped);

            return new PathLink
            {
                RoadLinkId = virtualRoadId,
                Type = RoadTypes.VirtualLink,
                Code = (int)RoadTypes.VirtualLink,
                Vertices = new System.Collections.Generic.List<PrivoraPoint> { pointToSnap, snapped },
                LinkCoordinateFirstEnd = pointToSnap,
                LinkCoordinateOtherEnd = snapped,
                VirtualLink = road.RoadLinkId
            };
        }

        /// <summary>
        /// Nearest point on segment a-b, with t clamped to [0, 1]. E.g. a=(0,0), b=(10,0), p=(3,4)
        /// gives t=0.3 and (3,0); p=(-2,5) clamps to a. A zero-length segment returns a.
        /// </summary>
        private static PrivoraPoint Project(PrivoraPoint a, PrivoraPoint b, PrivoraPoint p)
        {
            var dx = b.XCoord - a.XCoord;
            var dy = b.YCoord - a.YCoord;
            var lengthSquared = dx * dx + dy * dy;
            var t = lengthSquared == 0 ? 0 : ((p.XCoord - a.XCoord) * dx + (p.YCoord - a.YCoord) * dy) / lengthSquared;
            t = t < 0 ? 0 : t > 1 ? 1 : t;
            return new PrivoraPoint(a.XCoord + t * dx, a.YCoord + t * dy);
        }
    }
}
