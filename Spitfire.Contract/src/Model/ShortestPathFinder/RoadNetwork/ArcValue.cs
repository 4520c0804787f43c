/*
 * Mutable record of one road arc: a numeric value, a key point, two end points, an inbound speed,
 * the road direction, a motorway flag and a feature index. The constructor copies each argument
 * into the matching property and stores the direction in the property spelled Diretion.
 */
using Privora.IO.Contract.GMLRoad;
using PointMap.Geometry;

namespace Spitfire.Contract.Model.ShortestPathFinder.RoadNetwork
{
    public class ArcValue
    {
        public double Value { get; set; }
        public PrivoraPoint Key { get; set; }
        public PrivoraPoint P1 { get; set; }
        public PrivoraPoint P2 { get; set; }
        public double InboundSpeed { get; set; }
        public RoadDirection Diretion { get; set; }
        public bool IsMotorway { get; set; }
        public int FeatureIndex { get; set; }

        public ArcValue(double value, 
            PrivoraPoint key, 
            PrivoraPoint p1,
            PrivoraPoint p2, 
            double inboundSpeed, 
            RoadDirection direction, 
            bool isMotorway, 
            int featureIndex)
        {
            Value = value;
            Key = key;
            P1 = p1;
            P2 = p2;
            InboundSpeed = inboundSpeed;
            Diretion = direction;
            IsMotorway = isMotorway;
            FeatureIndex = featureIndex;
        }
    }
}
