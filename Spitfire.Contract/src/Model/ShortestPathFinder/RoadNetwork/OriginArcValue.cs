/*
 * Arc value that adds an outbound speed beside the inherited inbound speed. Its constructor takes
 * outboundSpeed between inboundSpeed and direction, passes the other arguments to ArcValue, and
 * then sets OutboundSpeed.
 */
using Privora.IO.Contract.GMLRoad;

namespace Spitfire.Contract.Model.ShortestPathFinder.RoadNetwork
{
    public class OriginArcValue : ArcValue
    {
        public double OutboundSpeed { get; set; }

        public OriginArcValue(double value, PointMap.Geometry.PrivoraPoint key, PointMap.Geometry.PrivoraPoint p1,
            PointMap.Geometry.PrivoraPoint p2, double inboundSpeed, double outboundSpeed, RoadDirection direction, bool isMotorway, int featureIndex) : base(value, key, p1, p2, inboundSpeed, direction, isMotorway, featureIndex)
        {
            OutboundSpeed = outboundSpeed;
        }
    }
}
