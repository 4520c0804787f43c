/*
 * Contract that adds virtual links from a road link to a snapped point.
 */
using Privora.IO.Contract.GMLRoad;
using PointMap.Geometry;

namespace Privora.IO.Contract.ITN
{
    public interface IVirtualLinkProvider
    {
        PathLink AddVirtualLinks(RoadLink road, PrivoraPoint pointToSnap, string virtualRoadId);
    }
}
