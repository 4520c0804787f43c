using System.Collections.Generic;
using System.Linq;
using PointMap.Geometry;
using Privora.IO.Contract;
using PointMap.Interfaces;

namespace Spitfire.Contract
{
    /// <summary>
    /// Indexes each road segment under the keys of both its endpoints. IsSafe tests a new edge only
    /// against segments stored under the key of one of that edge's own endpoints. Which segments
    /// get tested therefore depends on how ToKVP and LooseCoordination group points.
    /// </summary>
    [System.Serializable]
    public class RoadConflictChecker
    {
        #region Variables

        /// <summary>
        /// All line segments which should be verified for new lines
        /// To access faster line segments are stored in the LooseCoordination class according to x and y of their start and end vertices
        /// </summary>
        private readonly LooseCoordination<KeyValuePair<PrivoraPoint, PrivoraPoint>> _conflictRoads;

        #endregion

        #region Constructor

        /// <summary>
        /// Construction of road conflict checker with privora features
        /// </summary>
        /// <param name="features">input road features which length exceed certain limit</param>
        /// <param name="looseness">this variable impacts the way the points are saved in the lose coordination list, see LooseCoordination class</param>
        public RoadConflictChecker(List<PrivoraFeature> features, int looseness = 500)
        {
            _conflictRoads = new LooseCoordination<KeyValuePair<PrivoraPoint, PrivoraPoint>>(looseness);
            Add(features);
        }

        /// <summary>
        /// Construction of empty road conflict checker
        /// </summary>
        /// <param name="looseness">this variable impacts the way the points are saved in the lose coordination list, see LooseCoordination class</param>
        public RoadConflictChecker(int looseness = 500)
        {
            _conflictRoads = new LooseCoordination<KeyValuePair<PrivoraPoint, PrivoraPoint>>(looseness);
        }
        #endregion

        #region Method

        /// <summary>
        /// Add list of features to road checker
        /// </summary>
        /// <param name="features">input road features which length exceed certain limit</param>
        public void Add(List<PrivoraFeature> features)
        {
            // A null list throws here; an empty list adds nothing.
            foreach (PrivoraFeature feature in features)
            {
                Add(feature);
            }
        }

        /// <summary>
        /// Insert a line segment into road checker
        /// </summary>
        /// <param name="pair">Key and Value signifies start and end point of the the line respectively</param>
        public void Add(KeyValuePair<PrivoraPoint, PrivoraPoint> pair)
        {
            // Stored under both endpoint keys so that a lookup from either end of a new edge finds
            // it. Each segment therefore appears twice in the store.
            _conflictRoads.Add(pair.Key.ToKVP(), pair);
            _conflictRoads.Add(pair.Value.ToKVP(),pair);
        }
        /// <summary>
        /// Insert a road feature to road checker
        /// </summary>
        /// <param name="feature">curve line </param>
        public void Add(PrivoraFeature feature)
        {
            // Consecutive vertices form the segments, so a feature with n vertices adds n - 1
            // segments; for example, 4 vertices give 3. A feature with fewer than 2 vertices adds
            // nothing.
            for (int i = 0; i < feature.Vertices.Count - 1; i++)
            {
                var v = new KeyValuePair<PrivoraPoint, PrivoraPoint>(feature.Vertices[i], feature.Vertices[i + 1]);
                Add(v);
            }

        }
        /// <summary>
        /// Verifies if an input edge is safe
        /// </summary>
        /// <param name="lineSegmentStart">start of the edge</param>
        /// <param name="lineSegmentEnd">end of the edge</param>
        /// <returns>true if there is no conflict with the input line segment</returns>
        public bool IsSafe(PrivoraPoint lineSegmentStart, PrivoraPoint lineSegmentEnd)
        {
            var pointKey = lineSegmentStart.ToKVP();
            // The double negation is an Any: the edge is unsafe as soon as one segment indexed at
            // the start key crosses it. A key with no entry means there are no candidates, not a
            // conflict.
            if (_conflictRoads.ContainsKey(pointKey) && !_conflictRoads[pointKey].All(c => !MultipleDistanceDijkstraHelper.LineSegmentsAreCrossing(lineSegmentStart, lineSegmentEnd, c.Key, c.Value)))
            {
                return false;
            }
            // A segment stored under both keys may be tested twice; this changes only the work
            // done, not the result.
            pointKey = lineSegmentEnd.ToKVP();
            return !_conflictRoads.ContainsKey(pointKey) || _conflictRoads[pointKey].All(c => !MultipleDistanceDijkstraHelper.LineSegmentsAreCrossing(lineSegmentStart, lineSegmentEnd, c.Key, c.Value));
        }

        #endregion
    }
    [System.Serializable]
    public class RoadTypeSpeed: IShadowCopy<RoadTypeSpeed>
    {
        /// <summary>
        /// The Privora code associated with the road
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// The maximum allowed speed to use by cars
        /// </summary>
        public double CarSpeed { get; set; }
        /// <summary>
        /// The maximum allowed speed to use by cycles
        /// </summary>
        public double CycleSpeed { get; set; }
        /// <summary>
        /// The maximum allowed speed to use by pedestrian and walkings
        /// </summary>
        public double WalkSpeed { get; set; }
        
        /// <summary>
        /// The maximum allowed speed to use by cars against road direction
        /// </summary>
        public double ReverseCarSpeed { get; set; }
        /// <summary>
        /// The maximum allowed speed to use by cycles against road direction
        /// </summary>
        public double ReverseCycleSpeed { get; set; }
        /// <summary>
        /// The maximum allowed speed to use by pedestrian and walkings against road direction
        /// </summary>
        public double ReverseWalkSpeed { get; set; }

        //Multi Layer Support
        /// <summary>
        /// minimum weight needed to use the layer 2 of this road
        /// </summary>
        public double Car2 { get; set; }
        /// <summary>
        /// minimum weight needed to use the layer 3 of this road
        /// </summary>
        public double Car3 { get; set; }
        /// <summary>
        /// minimum weight needed to use the layer 4 of this road
        /// </summary>
        public double Car4 { get; set; }
        /// <summary>
        /// minimum weight needed to use the layer 5 of this road
        /// </summary>
        public double Car5 { get; set; }
        /// <summary>
        /// minimum weight needed to use the layer 6 of this road
        /// </summary>
        public double Car6 { get; set; }

        /// <summary>
        /// minimum weight needed to use the layer 2 against the road direction of this road
        /// </summary>
        public double RevCar2 { get; set; }
        /// <summary>
        /// minimum weight needed to use the layer 3 against the road direction of this road
        /// </summary>
        public double RevCar3 { get; set; }
        /// <summary>
        /// minimum weight needed to use the layer 4 against the road direction of this road
        /// </summary>
        public double RevCar4 { get; set; }
        /// <summary>
        /// minimum weight needed to use the layer 5 against the road direction of this road
        /// </summary>
        public double RevCar5 { get; set; }
        /// <summary>
        /// minimum weight needed to use the layer 6 against the road direction of this road
        /// </summary>
        public double RevCar6 { get; set; }

        /// <summary>
        /// All members are value types, so this copy shares no state with the original. A property
        /// added to the class must also be listed here, or copies get its default of 0.
        /// </summary>
        public RoadTypeSpeed ShadowCopy()
        {
            return new RoadTypeSpeed()
            {
                Code = Code,
                CarSpeed = CarSpeed,
                CycleSpeed = CycleSpeed,
                WalkSpeed = WalkSpeed,
                ReverseCarSpeed = ReverseCarSpeed,
                ReverseCycleSpeed = ReverseCycleSpeed,
                ReverseWalkSpeed = ReverseWalkSpeed,
                Car2 = Car2,
                Car3 = Car3,
                Car4 = Car4,
                Car5 = Car5,
                Car6 = Car6,
                RevCar2 = RevCar2,
                RevCar3 = RevCar3,
                RevCar4 = RevCar4,
                RevCar5 = RevCar5,
                RevCar6 = RevCar6
            };
        }
    }
}
