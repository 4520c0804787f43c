/*
 * Groups points by the set of stops each one can reach. ReachabilityAnalysis builds a map from
 * point ID to reachable stop IDs, either by straight-line distance or by walking time over a road
 * network. ClusterFinder.FindClusters then merges points whose reachable stop sets contain exactly
 * the same IDs. Each returned cluster is a set of point IDs.
 */
using Privora.IO.Contract.CIF.Lite;
using PointMap.Geometry;
using Spitfire.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Spitfire.Engine.DuplicateDetector
{
    public class ClusterFinder
    {
        public static List<HashSet<int>> FindClusters(Dictionary<int, HashSet<int>> reachables)
        {
            // Keys are the stop sets themselves, but HashSet<int> compares by reference, so a
            // lookup by key cannot find an equal set; matching is done by the explicit scan below,
            // costing one set comparison per existing cluster for each point.
            Dictionary<HashSet<int>, HashSet<int>> clusters = new Dictionary<HashSet<int>, HashSet<int>>();

            // Grouping based on the shared stop IDs
            foreach (var pointID in reachables.Keys)
            {
                var stops = reachables[pointID];
                bool addedToCluster = false;

                foreach (var cluster in clusters.Keys)
                {
                    // Equal counts plus a union no larger than either set means the sets hold the
                    // same IDs: {1,2} and {2,1} give a union of 2 and match, while {1,2} and {1,3}
                    // give 3 and do not. Two empty sets also match, so all points reaching no stop
                    // share one cluster.
                    if (cluster.Count == stops.Count && cluster.Union(stops).ToHashSet().Count == stops.Count)
                    {
                        addedToCluster = true;
                        clusters[cluster].Add(pointID);
                        // A new key is only added when no existing key matched, so no two keys
                        // hold the same IDs and the first match is the only one.
                        break;
                    }
                }

                if (!addedToCluster)
                {
                    clusters[reachables[pointID]] = new HashSet<int>() { pointID };
                }
            }

            return clusters.Values.ToList();
        }
    }

    internal static class ReachabilityAnalysis
    {
        /// <summary>
        /// Marks a stop as reachable from a point when their Euclidean distance, in coordinate
        /// units, is strictly below cutoffDistance. For a point at (0,0) and a stop at (3,4) the
        /// distance is 5: excluded with cutoff 5, included with cutoff 6.
        /// </summary>
        public static Dictionary<int, HashSet<int>> CrowFlyAnalysis(
            List<PrivoraPoint> points,
            List<Stop> stops,
            int cutoffDistance)
        {
            Dictionary<int, HashSet<int>> reachables = new Dictionary<int, HashSet<int>>();

            // Every point gets an entry before the parallel loop starts, so the loop only reads
            // existing keys and adds to existing sets; points with no stop in range keep an empty
            // set.
            foreach (var point in points)
            {
                reachables[point.Id] = new HashSet<int>();
            }

            object lockObject = new object();

            Parallel.ForEach(points, p =>
            {
                foreach (var stop in stops)
                {
                    var xDiffSquared = Math.Pow(p.XCoord - stop.XCoord, 2);
                    var yDiffSquared = Math.Pow(p.YCoord - stop.YCoord, 2);
                    var distance = Math.Sqrt(xDiffSquared + yDiffSquared);

                    if (distance < cutoffDistance)
                    {
                        // HashSet is not thread-safe and points with the same Id share one set, so
                        // adds from parallel iterations are serialised on one lock.
                        lock (lockObject)
                        {
                            reachables[p.Id].Add(stop.StopId);
                        }
                    }
                }
            });

            return reachables;
        }

        /// <summary>
        /// Uses walking times from the road-network helper instead of straight-line distance. Only
        /// points that appear as keys in the helper's result get an entry, unlike CrowFlyAnalysis,
        /// which creates one for every point.
        /// </summary>
        public static Dictionary<int, HashSet<int>> OnRoadAnalysis(Dictionary<string, PrivoraFeature> roadNetwork, List<PrivoraPoint> points, List<Stop> stops, float walkingSpeed, float walkingVariance, int cutoffDistance, bool normalizeRoads = false)
        {
            var cp = new RoadCalculationParams
            {
                WalkSpeed = walkingSpeed,
                AccessibilityType = AccessibilityType.BusStop,
                CalculationType = CalculationType.Walk,
                WalkVarianceWhenNotOnNetwork = walkingVariance,
                NormalizeRoads = normalizeRoads,
            };
            var walkTimes = PointToPointWalktimeHelper.PointToPointsWalkTimeMultiThread(
                    cp,
                    roadNetwork,
                    isRoadBase: true,
                    cutoffDistance,
                    stops,
                    PointToPointWalktimeHelper.PointToPointType.StopToStop,
                    maxNumberOfNeighbours: int.MaxValue,
                    saveGraph: false,
                    progressStart: 0,
                    progressSlice: 100.0f,
                    currentStep: 0,
                    totalSteps: 100,
                    points: points,
                    cancellationToken: default,
                    notifier: null,
                    hasInternalNotifier: true);

            var reachables = new Dictionary<int, HashSet<int>>();
            foreach (var point in walkTimes.Keys)
            {
                // A stop counts as reachable when it appears as a key in the point's walk-time
                // map; the time values themselves are discarded.
                reachables[point] = walkTimes[point].Keys.ToHashSet();
            }

            return reachables;
        }
    }


}
