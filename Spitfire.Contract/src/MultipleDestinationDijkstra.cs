/*
 * Builds a directed road graph from line features, origin points and destination points, then runs
 * a label-setting shortest-path search that starts at destinations and settles origins, returning
 * one result per origin with cost, length and, optionally, a route and the road link ids used.
 * MakeGraph must run first. It adds feature segments as nodes and edges, then turn, no-entry and
 * grade-separation restrictions, then connector edges for origins, and finally connector edges for
 * destinations, which reuse the points where origins met road segments. MultiThreadCalc checks
 * that the requested points exist in that graph, then runs either one search seeded from all
 * destinations or one search per group of nearby points in parallel. Road links are stored twice,
 * in Edges and in a mirrored TempEdge list, and MakeGraph swaps the two for inbound calculations.
 * The two static locks guard graph changes and shared collections while parallel loops write them.
 */
using Privora.IO.Contract.GMLRoad;
using Privora.IO.Core.Extensions;
using PointMap;
using PointMap.Delegates;
using PointMap.Geometry;
using PointMap.Memory;
using Spitfire.Contract.Model.ShortestPathFinder.RoadNetwork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Spitfire.Contract
{
    /// <summary>
    /// Every member declared here is static, so the state it touches lives in the graph passed in,
    /// in the two static locks, and in the static notifier and helpers such as NotifierMethod and
    /// CheckAndDirectSaveToCsv inherited from DestinationDijkstra.
    /// </summary>
    [Serializable]
    public class MultipleDestinationDijkstra : DestinationDijkstra<MDResult>
    {
        /// <summary>
        /// Guards graph structure written from parallel bodies: creation of origin and destination
        /// nodes together with the running node counter, and appends to a node's Restrictions list.
        /// </summary>
        private static readonly object Lock = new object();
        /// <summary>
        /// Guards the per-point nearest-segment dictionaries while the graph is built and the
        /// shared results list in MultiThreadCalc. Both locks are static, so separate calls in one
        /// process wait on the same objects.
        /// </summary>
        private static readonly object Lock2 = new object();

        /// <summary>
        /// With justFindBestDestination, one search gives each origin its single cheapest
        /// destination. Otherwise each group from LimiteNumberOfDestinationPerEachOrigin gets its
        /// own search, and the groups run in parallel. Afterwards it can attach road link ids and
        /// append inaccessible pairs. Results are written through CheckAndDirectSaveToCsv at the
        /// start, after each group and at the end.
        /// </summary>
        public static IEnumerable<MDResult> MultiThreadCalc(DijkstraGraph graph, IList<PrivoraPoint> origins,
            IList<PrivoraPoint> destinations, ProgressNotifier notifier = null, bool justFindBestDestination = true, CancellationToken cancellationToken = default)
        {
            // Points are compared by coordinates, not by id, so every requested point must sit
            // where one of graph.Origins or graph.Destinations was placed when the graph was
            // built. Run later looks destinations up by position and origins by id in maps filled
            // from those lists.
            if (!CheckOdPairs(graph, origins, destinations))
            {
                throw new Exception("Undefined OD Pairs!");
            }

            // Replaces the static notifier, the same member MakeGraph sets, so progress from this
            // call goes to the notifier passed here.
            Notifier = notifier;
            var results = new List<MDResult>();

            // IsDirectWalk is left out of every CSV write made by this call.
            var ignoreColumnsInCSV = new List<string>() {nameof(MDResult.IsDirectWalk)};
            // The first write happens before any result exists and passes the flags (true, false).
            // Writes after each parallel group pass (false, true), and the closing writes pass
            // (false, false).
            CheckAndDirectSaveToCsv(graph.CalculationParams, results, ignoreColumnsInCSV, true, false);

            // Empty input returns the empty list right after that first write, skipping the
            // search, route building and the inaccessible-pair step.
            if (!origins.Any() || !destinations.Any())
            {
                return results;
            }

            if (justFindBestDestination)
            {
                // Each node gets a fresh, empty label list. Run appends labels to these lists, and
                // AddDestinationIds needs each destination's list to start empty. The same
                // dictionary is kept for route building below, which reads the labels this search
                // left behind.
                var nodesCpd = graph.NodesCPDIds.ToDictionary(n => n, n => new List<CostParentDestination>());
                // One search seeded by every destination at once, so each origin is settled by
                // whichever destination reaches it at the lowest cost.
                var dic = Run(
                    graph,
                    nodesCpd, 
                    new HashSet<int>(origins.Select(p => p.Id)),
                    destinations, cancellationToken);
                // With ReturnAccessibleResultOnly, results whose time roughly equals IgnoreValue
                // or is above it are dropped. For example, with IgnoreValue 3600 a time of 1200 is
                // kept, while 3600 and 4000 are dropped.
                var dicResult = !graph.CalculationParams.ReturnAccessibleResultOnly
                    ? dic.ToArray()
                    : dic.Where(r => !r.TotalJourneyTime.IsApproximatelyEquals(graph.CalculationParams.IgnoreValue) &&
                                     r.TotalJourneyTime <= graph.CalculationParams.IgnoreValue).ToArray();
                results.AddRange(dicResult);

                // Find Path
                if (graph.CalculationParams.SaveDijkstra)
                {
                    // Routes are built only for the first MaxNumberOfODPairsOnPathReport results,
                    // in result order. For example, a cap of 10 with 4 results builds 4 routes.
                    var maxCount = results.Count;
                    for (var i = 0; i < graph.CalculationParams.MaxNumberOfODPairsOnPathReport && i < maxCount; i++)
                    {
                        // Cancellation is checked once per route, because each route walks labels
                        // across the graph.
                        cancellationToken.ThrowIfCancellationRequested();
                        // Route building reads the labels this search left in nodesCpd, so it must
                        // use the same dictionary and run before another search. The last argument
                        // tells the helper whether the time is below float.MaxValue.
                        results[i].Route = MultipleDistanceDijkstraHelper.OriginDestinationResult(graph, nodesCpd, results[i].OriginId, results[i].TotalJourneyTime < float.MaxValue);
                    }
                }
            }
            else
            {
                // Groups each key point with a bounded list of points, using
                // MaxODCrowFliesDistance and the ODMatching rule. The count argument is
                // DestinationCatchmentVariance × MaxNumberOfDestinationPerOrigin, for example 1.5
                // × 10 = 15. ToArray runs the helper once, so Length and the parallel loop see the
                // same groups.
                var destinationPerOrigins = MultipleDistanceDijkstraHelper
                    .LimiteNumberOfDestinationPerEachOrigin(origins, destinations,
                        graph.CalculationParams.MaxODCrowFliesDistance,
                        graph.CalculationParams.DestinationCatchmentVariance *
                        graph.CalculationParams.MaxNumberOfDestinationPerOrigin,
                        graph.CalculationParams.ODMatching, cancellationToken).ToArray();

                // Starts the per-group phase; later reports move the fourth argument from 50 up to
                // 100.
                NotifierMethod(new ProgressNotifierParams(0, 7, "Calculating", 50, destinationPerOrigins.Count(), 7));
                var pathReportCnt = 0;
                var cnt = 0;
                var total = destinationPerOrigins.Length;
                // Each body owns its own label dictionary and result array. Only pathReportCnt,
                // cnt and the shared results list are used across threads, through Interlocked and
                // Lock2.
                var loopResult = Parallel.ForEach(destinationPerOrigins, new ParallelOptions() { MaxDegreeOfParallelism = graph.CalculationParams.MaxConcurrentProccess }, (destinationPerOrigin, loopState) =>
                {
                    // Stop prevents further groups from starting, but the current body still runs
                    // to its end. The cancellation exception is thrown after the loop.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        loopState.Stop();
                    }

                    // Each group gets fresh labels, because a search both seeds and fills its own
                    // dictionary. Sharing one dictionary would mix costs between groups running at
                    // the same time.
                    var nodesCpd = graph.NodesCPDIds.ToDictionary(n => n, n => new List<CostParentDestination>());
                    // The group's key point is the only seed, and the group's points are the ids
                    // the search must settle. Each result's OriginId is therefore a group point,
                    // and its destination is the node at the key's position.
                    var result = Run(
                        graph,
                        nodesCpd, 
                        new HashSet<int>(destinationPerOrigin.Value.Select(p => p.Id)),
                        new List<PrivoraPoint>() { destinationPerOrigin.Key }, cancellationToken);
                    var resultArray = !graph.CalculationParams.ReturnAccessibleResultOnly
                        ? result.ToArray()
                        : result.Where(r => !r.TotalJourneyTime.IsApproximatelyEquals(graph.CalculationParams.IgnoreValue) &&
                                            r.TotalJourneyTime <= graph.CalculationParams.IgnoreValue).ToArray();
                    
                    // Run leaves DestinationId at 0 when no destination was found within
                    // MaxJourneyCost. Setting it to the key's id keeps every result tied to its
                    // pair.
                    foreach (var mdResult in resultArray.Where(mdResult => mdResult.DestinationId == 0))
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            loopState.Stop();
                        }

                        mdResult.DestinationId = destinationPerOrigin.Key.Id;
                    }
                    if (graph.CalculationParams.SaveDijkstra)
                    {
                        // pathReportCnt is shared by all groups, so the cap on built routes
                        // applies to the whole run, not to each group.
                        for (var i = 0; i < resultArray.Count() && pathReportCnt < graph.CalculationParams.MaxNumberOfODPairsOnPathReport; i++)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                loopState.Stop();
                            }

                            // The route comes from this group's own labels, so it has to be built
                            // inside the body, while nodesCpd still holds them.
                            resultArray[i].Route = MultipleDistanceDijkstraHelper.OriginDestinationResult(
                                graph,
                                nodesCpd, 
                                resultArray[i].OriginId,
                                resultArray[i].TotalJourneyTime < double.MaxValue);
                            Interlocked.Increment(ref pathReportCnt);
                        }
                    }

                    // Appending and writing under one lock keeps each CSV write in step with the
                    // list it reads. This write passes the flags (false, true).
                    lock (Lock2)
                    {
                        results.AddRange(resultArray);
                        CheckAndDirectSaveToCsv(graph.CalculationParams, results, ignoreColumnsInCSV, false, true);
                    }
                        
                    Interlocked.Increment(ref cnt);
                    // Progress runs from 50 to 100 with integer division. For example, 10 of 40
                    // groups done gives 50 + 500/40 = 62.
                    NotifierMethod(new ProgressNotifierParams(cnt, 7, "Calculating", 50 + 50*cnt/total, total, 7));
                    // Memory.ReEvaluateWorkingSet is called on every 50th completed group rather
                    // than after each one.
                    if (cnt % 50 == 0)
                    {
                        Memory.ReEvaluateWorkingSet();
                    }
                });

                // IsCompleted is false only after Stop was called, so throwing here turns a
                // stopped loop into an OperationCanceledException instead of returning partial
                // results.
                if (!loopResult.IsCompleted)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Closing write for this branch, with the flags (false, false).
                CheckAndDirectSaveToCsv(graph.CalculationParams, results, ignoreColumnsInCSV, false, false);
            }

            // Maps each route to road link ids. PointToFeature is filled only when ReturnRoadToids
            // was already set while the graph was built.
            if (graph.CalculationParams.ReturnRoadToids)
            {
                FindFeatureWhichHasBeenUsed(results, graph.PointToFeature, graph.CalculationParams.Features.Select(f=>f.Value).ToList(), cancellationToken);
            }

            NotifierMethod(new ProgressNotifierParams(1, 7, "Calculating - Adding not accessible OD pairs.", 100, 1, 7));

            // Inaccessible pairs are added only when results are not limited to accessible ones.
            // The helper receives ODMatching, MaxODCrowFliesDistance and IgnoreValue to pick and
            // fill those pairs, followed by a last CSV write with the flags (false, false).
            if (!graph.CalculationParams.ReturnAccessibleResultOnly)
            {
                results.AddRange(MultipleDistanceDijkstraHelper.GetInaccessibleResults<MDResult>(origins, destinations,
                    graph.CalculationParams.ODMatching,
                    graph.CalculationParams.MaxODCrowFliesDistance, graph.CalculationParams.IgnoreValue,
                    cancellationToken));
                CheckAndDirectSaveToCsv(graph.CalculationParams, results, ignoreColumnsInCSV, false, false);
            }

            return results;
        }

        /// <summary>
        /// Fills each routed result's Toids with the distinct road link ids along its route.
        /// Features are found through PointToFeature, which maps a truncated coordinate to indexes
        /// into the features list, so that list must be in the order used when the graph was built.
        /// </summary>
        private static void FindFeatureWhichHasBeenUsed(
            IEnumerable<MDResult> results,
            IDictionary<KeyValuePair<double, double>, List<int>> pointToFeature,
            IList<PrivoraFeature> features,
            CancellationToken cancellationToken = default)
        {
            results
                .Where(r => r.Route != null && r.Route.Any())
                .ForeachWithCancellation(result =>
                {
                    var toids = new List<string>();
                    // The route is walked in reverse order. Enumerable.Reverse plus ToArray works
                    // on a copy, so result.Route itself keeps its order.
                    var routeInArc = Enumerable.Reverse(result.Route).ToArray();
                    var size = routeInArc.Count();
                    for (var i = 0; i < size - 1; i++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var start = routeInArc[i].Point;
                        var end = routeInArc[i + 1].Point;
                        // A step whose two points match within tolerance 1 is treated as a single
                        // position and adds no link.
                        if (start.HasSameCoordinationWith(end, 1))
                        {
                            continue;
                        }

                        // A point never registered in PointToFeature, such as an origin position
                        // off the network, adds nothing.
                        if (!pointToFeature.ContainsKey(start.ToKVP()))
                        {
                            continue;
                        }

                        // Candidate features are those recorded at the step's start point,
                        // resolved by index into the features list.
                        var filteredFeatures = new List<PrivoraFeature>();
                        pointToFeature[start.ToKVP()].ForEach(fId => filteredFeatures.Add(features[fId]));

                        // At the second point and at the last step, a lone candidate is accepted
                        // directly. Connector cross points are registered in PointToFeature but
                        // are not among any feature's vertices, so the vertex test below could not
                        // match them.
                        if ((i == 1 || i == size - 2) && filteredFeatures.Count == 1)
                        {
                            toids.Add(filteredFeatures.First().RoadLinkId);
                            continue;
                        }

                        // Otherwise a candidate counts only when both ends of the step match one
                        // of its vertices within 0.5, so a feature that only touches the start
                        // point is not taken. The lambda's return moves on to the next candidate.
                        filteredFeatures.ForeachWithCancellation(f =>
                        {
                            if (!f.Vertices.Where(v => v.HasSameCoordinationWith(start, 0.5)).Any())
                            {
                                return;
                            }

                            if (!f.Vertices.Where(v => v.HasSameCoordinationWith(end, 0.5)).Any())
                            {
                                return;
                            }

                            toids.Add(f.RoadLinkId);
                        }, cancellationToken);
                    }

                    // Distinct keeps first-seen order, so the ids follow the reversed route.
                    result.Toids = new List<string>(toids.Distinct());
                }, cancellationToken);
        }

        /// <summary>
        /// Connects each origin to the road network. It returns, for each segment (p1, p2) that an
        /// origin attached to partway along, the list of cross points on it;
        /// AddDestinationsToGraphMt uses that map to link destinations directly along shared
        /// segments. Step 1 runs in parallel and chooses one segment per origin. Step 2 runs
        /// sequentially and adds the nodes and edges.
        /// </summary>
        private static Dictionary<KeyValuePair<PrivoraPoint, PrivoraPoint>, List<PrivoraPoint>> AddOriginsToGraphMt(
            DijkstraGraph graph,
            IList<PrivoraFeature> features,
            LooseCoordination<KeyValuePair<int, int>> coordinations,
            float start, float slice, CancellationToken cancellationToken = default)
        {
            // Filled in step 2 and handed to the destination step.
            var crossPointsOfEdge = new Dictionary<KeyValuePair<PrivoraPoint, PrivoraPoint>, List<PrivoraPoint>>();
            // The chosen segment for each origin point, written from parallel bodies under Lock2
            // and read in step 2.
            var inArcDistance = new Dictionary<PrivoraPoint, OriginArcValue>();
            // Node ids are dense from 0, so the current count is the next free id. Every lambda
            // below captures this variable and advances it under Lock in step 1, or sequentially
            // in step 2.
            var nodesCnt = graph.Nodes.Count;
            var totalOriginCnt = graph.Origins.Count;
            var toProcess = graph.Origins.Count;
            if (graph.Origins.Any())
            {
                var loopResult = Parallel.ForEach(graph.Origins, new ParallelOptions() { MaxDegreeOfParallelism = graph.CalculationParams.MaxConcurrentProccess }, (origin, loopState) =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        loopState.Stop();
                    }

                    // Candidate segments come from the spatial lookup built in AddFeaturesToGraph,
                    // keyed by the truncated origin position. Each entry holds a feature index and
                    // the index of the segment's first vertex.
                    var kvp = new KeyValuePair<double, double>(origin.XCoord, origin.YCoord).Truncate();
                    var selectedFeatures = coordinations[kvp];
                    var mFeatures = new List<KeyValuePair<int, int>>();
                    foreach (var kvpSe in selectedFeatures)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            loopState.Stop();
                        }

                        var feature = features[kvpSe.Key];
                        // Motorway segments near the origin are kept for the crossing test below,
                        // whether or not they are within reach.
                        if (feature.IsMotorway)
                        {
                            mFeatures.Add(kvpSe);
                        }

                        // With NormalizeRoads a feature is one straight segment from its first to
                        // its last vertex, matching the single edge AddFeaturesToGraph made for
                        // it. Otherwise the entry's vertex index and the next vertex are used.
                        var p1 = graph.CalculationParams.NormalizeRoads ? feature.Vertices.First() : feature.Vertices[kvpSe.Value];
                        var p2 = graph.CalculationParams.NormalizeRoads ? feature.Vertices.Last() : feature.Vertices[kvpSe.Value + 1];
                        // Key is the point on segment p1-p2 closest to the origin, and Value is
                        // its distance from the origin.
                        var distance = MultipleDistanceDijkstraHelper.NearestCrossPointAndDistanceToLineSegment(p1, p2, origin);

                        // Segments farther than MaxExternalConnectionDistance cannot be used. For
                        // example, with a limit of 50, a segment 60 away is skipped.
                        if (distance.Value > graph.CalculationParams.MaxExternalConnectionDistance)
                        {
                            continue;
                        }

                        // Carries everything step 2 needs: the distance, the cross point, both
                        // segment ends, both speeds for SpeedColumn, the direction, the motorway
                        // flag and the feature index.
                        var originSource = new OriginArcValue(distance.Value, distance.Key, p1, p2, feature.Speed(CalculationDirection.Inbound, graph.CalculationParams.SpeedColumn), feature.Speed(CalculationDirection.Outbound, graph.CalculationParams.SpeedColumn), feature.Direction, feature.IsMotorway, kvpSe.Key);
                        lock (Lock2)
                        {
                            // Keeps the nearest segment so far; on equal distance the later one
                            // replaces it. The continue inside the lock moves to the next
                            // candidate.
                            if (inArcDistance.ContainsKey(origin) && inArcDistance[origin].Value < distance.Value)
                            {
                                continue;
                            }

                            inArcDistance[origin] = originSource;
                        }
                    }

                    var fromMotorWay = false;
                    lock (Lock2)
                    {
                        // If the nearest usable segment is a motorway, its entry is dropped and a
                        // non-motorway segment is looked for instead. If none qualifies, the
                        // origin gets no connector at all.
                        if (inArcDistance.ContainsKey(origin) && inArcDistance[origin].IsMotorway)
                        {
                            inArcDistance.Remove(origin);
                            fromMotorWay = true;
                        }
                    }

                    if (fromMotorWay)
                    {
                        // Tracks the best distance within this second pass only; as in the first
                        // pass, an equal distance still replaces the current choice.
                        var shortestDistance = double.MaxValue;
                        foreach (var kvpSe in selectedFeatures)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                loopState.Stop();
                            }

                            var feature = features[kvpSe.Key];
                            if (feature.IsMotorway)
                            {
                                continue;
                            }

                            var p1 = graph.CalculationParams.NormalizeRoads ? feature.Vertices.First() : feature.Vertices[kvpSe.Value];
                            var p2 = graph.CalculationParams.NormalizeRoads ? feature.Vertices.Last() : feature.Vertices[kvpSe.Value + 1];
                            var distance = MultipleDistanceDijkstraHelper.NearestCrossPointAndDistanceToLineSegment(p1, p2, origin);

                            if (distance.Value > graph.CalculationParams.MaxExternalConnectionDistance || distance.Value > shortestDistance)
                            {
                                continue;
                            }

                            // A candidate is refused if the straight link from the origin to its
                            // cross point crosses any nearby motorway segment collected above. The
                            // first crossing found ends the test.
                            var lineSegmentsAreCrossing = false;
                            foreach (var cp in mFeatures)
                            {
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    loopState.Stop();
                                }

                                var fCross = features[cp.Key];
                                var p1Cross = graph.CalculationParams.NormalizeRoads ? fCross.Vertices.First() : fCross.Vertices[cp.Value];
                                var p2Cross = graph.CalculationParams.NormalizeRoads ? fCross.Vertices.Last() : fCross.Vertices[cp.Value + 1];
                                lineSegmentsAreCrossing = MultipleDistanceDijkstraHelper.LineSegmentsAreCrossing(origin, distance.Key, p1Cross, p2Cross);
                                if (lineSegmentsAreCrossing)
                                {
                                    break;
                                }
                            }
                            if (lineSegmentsAreCrossing)
                            {
                                continue;
                            }

                            var originSource = new OriginArcValue(distance.Value, distance.Key, p1, p2, feature.Speed(CalculationDirection.Inbound, graph.CalculationParams.SpeedColumn), feature.Speed(CalculationDirection.Outbound, graph.CalculationParams.SpeedColumn), feature.Direction, feature.IsMotorway, kvpSe.Key);
                            shortestDistance = distance.Value;
                            lock (Lock2)
                            {
                                inArcDistance[origin] = originSource;
                            }
                        }
                    }

                    // toProcess counts down, so processedCnt is the number of origins finished.
                    // Step 1 covers the first 80 percent of this slice. For example, start 10,
                    // slice 20 and 50 of 100 origins done gives 10 + 50·20·0.8/100 = 18.
                    Interlocked.Decrement(ref toProcess);
                    var processedCnt = totalOriginCnt - toProcess;
                    NotifierMethod(new ProgressNotifierParams(processedCnt, 2, "Making Graph: Adding origins Step 1", (int) (start + processedCnt * slice * 0.8 / totalOriginCnt), totalOriginCnt, 7));

                    // Origins at the same truncated position share one node, including a road
                    // vertex already there, and OriginToNodeId maps each origin id to that node.
                    // New nodes also go into NodesCPDIds so that searches give them a label list.
                    lock (Lock)
                    {
                        var p = new KeyValuePair<double, double>(origin.XCoord, origin.YCoord).Truncate();
                        if (!graph.PositionToNodeId.ContainsKey(p))
                        {
                            graph.Nodes.Add(nodesCnt, new MDDNode());
                            graph.NodesCPDIds.Add(nodesCnt);
                            graph.PositionToNodeId.Add(p, nodesCnt);
                            graph.OriginToNodeId.Add(origin.Id, nodesCnt++);
                        }
                        else
                        {
                            graph.OriginToNodeId.Add(origin.Id, graph.PositionToNodeId[p]);
                        }
                    }

                });

                // A stopped loop means cancellation was requested. Throwing here keeps step 2 from
                // running on a partial set of origins.
                if (!loopResult.IsCompleted)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            // The off-network speed is WalkSpeed divided by WalkVarianceWhenNotOnNetwork. For
            // example, 1.4 / 2 = 0.7, so a 14-unit connector costs 20.
            var offNetworkSpeed = graph.CalculationParams.WalkSpeed / graph.CalculationParams.WalkVarianceWhenNotOnNetwork;
            var cnt = 0;
            // Step 2's progress total counts only the origins that found a segment.
            totalOriginCnt = inArcDistance.Count;
            // Step 2 runs sequentially over the chosen segments, so the graph writes below take no
            // lock.
            inArcDistance.ForeachWithCancellation(pair =>
                    {
                        // originId here is the origin's node id, not the point id.
                        var originId = graph.PositionToNodeId[new KeyValuePair<double, double>(pair.Key.XCoord, pair.Key.YCoord).Truncate()];
                        var key = new KeyValuePair<PrivoraPoint, double>(pair.Value.Key, pair.Value.Value);
                        var p1 = pair.Value.P1;
                        var p2 = pair.Value.P2;
                        var inboundSpeed = pair.Value.InboundSpeed;
                        var outboundSpeed = pair.Value.OutboundSpeed;
                        var dir = pair.Value.Diretion;

                        var distance = key.Value;
                        // A connector's first cost is time and its second cost is length.
                        // EarliestArrivalTime swaps them, matching the swap made for road edges.
                        var walkDistanceOut = (float)(distance / offNetworkSpeed);
                        var walkDistanceIn = (float)distance;

                        if (graph.CalculationParams.CalculationType == CalculationType.EarliestArrivalTime)
                        {
                            var t = walkDistanceIn;
                            walkDistanceIn = walkDistanceOut;
                            walkDistanceOut = t;
                        }

                        // When the closest point is a segment end, the node already there gets the
                        // link to the origin node in both Edges and TempEdge. The connector
                        // therefore runs from network node to origin whichever list ends up
                        // primary.
                        if (key.Key == p1 || key.Key == p2)
                        {
                            var nodeId = graph.PositionToNodeId[new KeyValuePair<double, double>(key.Key.XCoord, key.Key.YCoord).Truncate()];
                            var kvp = new KeyValuePair<int, EdgeValue>(originId, new EdgeValue(walkDistanceOut, walkDistanceIn));
                            graph.Nodes[nodeId].Edges.Add(kvp);
                            graph.Nodes[nodeId].TempEdge.Add(kvp);
                        }

                        else
                        {
                            // Otherwise a node is created at the truncated cross point, or reused
                            // if another point already attached there.
                            var np = new KeyValuePair<double, double>(key.Key.XCoord, key.Key.YCoord).Truncate();

                            int nodeId;
                            if (!graph.PositionToNodeId.ContainsKey(np))
                            {
                                graph.Nodes.Add(nodesCnt, new MDDNode());
                                graph.NodesCPDIds.Add(nodesCnt);
                                graph.PositionToNodeId.Add(np, nodesCnt);
                                nodeId = nodesCnt;
                                nodesCnt++;
                            }
                            else
                            {
                                nodeId = graph.PositionToNodeId[np];
                            }

                            var cP = new PrivoraPoint(np.Key, np.Value);
                            // Records the cross point under its segment, so that destination
                            // connectors on the same segment can link to it.
                            var tKey = new KeyValuePair<PrivoraPoint, PrivoraPoint>(p1, p2);
                            if (crossPointsOfEdge.ContainsKey(tKey))
                            {
                                crossPointsOfEdge[tKey].Add(cP);
                            }
                            else
                            {
                                crossPointsOfEdge.Add(tKey, new List<PrivoraPoint>() { cP });
                            }
                            // Lets route-to-link matching find the feature from this cross point,
                            // which is not one of the feature's vertices.
                            AddToPointToFeature(graph, np, pair.Value.FeatureIndex);

                            // The segment is split at the cross point: walkDistance is the p1
                            // side, and the rest is the p2 side. For example, length 100 with the
                            // cross point 30 from p1, inbound speed 10 and outbound speed 5 gives
                            // indirectCostB = 3, indirectCostA = 6, direcCostA = 7 and direcCostB
                            // = 14.
                            var lDistance = p1.Distance(p2);
                            var walkDistance = p1.Distance(np.Key, np.Value);
                            graph.Nodes[nodeId].Edges.Add(new KeyValuePair<int, EdgeValue>(originId,
                                new EdgeValue(walkDistanceOut, walkDistanceIn)));
                            graph.Nodes[nodeId].TempEdge.Add(new KeyValuePair<int, EdgeValue>(originId,
                                new EdgeValue(walkDistanceOut, walkDistanceIn)));

                            // oneWay is true when both directions are allowed, that is, in
                            // walk-based routing or on a Bothway feature.
                            var oneWay = graph.CalculationParams.IsWalkBaseRouting ||
                                         dir == RoadDirection.Bothway;
                            var indirectCostA = (float)(walkDistance / outboundSpeed);
                            var indirectCostB = (float)(walkDistance / inboundSpeed);
                            var indirectSecondCostA = (float)walkDistance;
                            var indirectSecondCostB = (float)walkDistance;
                            if (graph.CalculationParams.CalculationType == CalculationType.EarliestArrivalTime)
                            {
                                var t = indirectSecondCostA;
                                indirectSecondCostA = indirectCostA;
                                indirectCostA = t;

                                t = indirectSecondCostB;
                                indirectSecondCostB = indirectCostB;
                                indirectCostB = t;
                            }

                            // A negative remainder would give an edge a negative cost, so it is
                            // clamped to float.Epsilon.
                            var iDistance = (float)(lDistance - walkDistance);
                            if (iDistance < 0)
                                iDistance = float.Epsilon;
                            var direcCostA = (float)(iDistance / inboundSpeed);
                            var direcCostB = (float)(iDistance / outboundSpeed);
                            var direcSecondCostA = iDistance;
                            var direcSecondCostB = iDistance;
                            if (graph.CalculationParams.CalculationType == CalculationType.EarliestArrivalTime)
                            {
                                var t = direcSecondCostA;
                                direcSecondCostA = direcCostA;
                                direcCostA = t;

                                t = direcSecondCostB;
                                direcSecondCostB = direcCostB;
                                direcCostB = t;
                            }

                            // Both segment ends must already exist as nodes from
                            // AddFeaturesToGraph.
                            var p1NodeId = graph.PositionToNodeId[p1.ToKVP()];
                            var p2NodeId = graph.PositionToNodeId[p2.ToKVP()];
                            var speedDirection = SpeedDirection.CarSpeed;
                            // For Forward and two-way segments, p1's primary list gets a link to
                            // the cross point priced on the p1 side, and p2's TempEdge gets one
                            // priced on the p2 side. After the inbound swap, the point is
                            // therefore entered from the other end. The restriction registered on
                            // p1 names p2 and the new node, with its meaning set by
                            // AddNewRestrictionFrom.
                            if (oneWay || dir == RoadDirection.Forward)
                            {
                                // On a two-way feature this half is tagged ReverseCarSpeed and the
                                // other half CarSpeed. A single-direction feature keeps CarSpeed.
                                if (dir == RoadDirection.Bothway)
                                    speedDirection = SpeedDirection.ReverseCarSpeed;
                                graph.Nodes[p1NodeId].Edges.Add(new KeyValuePair<int, EdgeValue>(nodeId,
                                    new EdgeValue(indirectCostB, indirectSecondCostB, speedDirection, features[pair.Value.FeatureIndex].RoadLinkId)));
                                graph.Nodes[p2NodeId].TempEdge.Add(new KeyValuePair<int, EdgeValue>(nodeId,
                                    new EdgeValue(direcCostA, direcSecondCostA, speedDirection, features[pair.Value.FeatureIndex].RoadLinkId)));
                                graph.Nodes[p1NodeId].AddNewRestrictionFrom(p2NodeId, nodeId);
                            }

                            // The mirror case for Backward and two-way segments: p2's primary list
                            // gets the p2-side price and p1's TempEdge the p1-side price, with a
                            // restriction on p2 naming p1 and the new node.
                            if (oneWay || dir == RoadDirection.Backward)
                            {
                                if (dir == RoadDirection.Bothway)
                                    speedDirection = SpeedDirection.CarSpeed;
                                graph.Nodes[p2NodeId].Edges.Add(new KeyValuePair<int, EdgeValue>(nodeId,
                                    new EdgeValue(direcCostB, direcSecondCostB, speedDirection, features[pair.Value.FeatureIndex].RoadLinkId)));
                                graph.Nodes[p1NodeId].TempEdge.Add(new KeyValuePair<int, EdgeValue>(nodeId,
                                    new EdgeValue(indirectCostA, indirectSecondCostA, speedDirection, features[pair.Value.FeatureIndex].RoadLinkId)));
                                graph.Nodes[p2NodeId].AddNewRestrictionFrom(p1NodeId, nodeId);
                            }
                        }

                        var ccnt = cnt;
                        cnt++;
                        // Step 2 fills the remaining 20 percent of the slice.
                        NotifierMethod(new ProgressNotifierParams(ccnt, 3, "Making Graph: Adding origins Step 2", (int)(start + slice * 0.8 + cnt * slice * 0.2 / totalOriginCnt), totalOriginCnt, 7));
                    },
                    cancellationToken);

            return crossPointsOfEdge;
        }

        /// <summary>
        /// Connects each destination to the network the same way origins are connected, but with
        /// links running from the destination outward, and records which node stands for which
        /// destination. When a destination attaches partway along a segment that also carries
        /// origin cross points, it is also linked straight to those points. Must run after
        /// AddOriginsToGraphMt, so that crossPointsOfEdge and the node count include the origin
        /// nodes.
        /// </summary>
        private static void AddDestinationsToGraphMt(
            DijkstraGraph graph,
            IList<PrivoraFeature> features, 
            IDictionary<KeyValuePair<PrivoraPoint, PrivoraPoint>, List<PrivoraPoint>> crossPointsOfEdge,
            LooseCoordination<KeyValuePair<int, int>> coordinations,
            float start, float slice, CancellationToken cancellationToken = default)
        {
            // Read after the origins were added, so new ids continue after theirs.
            var nodesCnt = graph.Nodes.Count;
            var inArcDistance = new Dictionary<PrivoraPoint, OriginArcValue>();
            
            var destinationNodeIds = new List<int>();
            var totalDestinationsCnt = graph.Destinations.Count;
            var toProcess = graph.Destinations.Count;
            if (graph.Destinations.Any())
            {
                var loopResult = Parallel.ForEach(graph.Destinations, new ParallelOptions() { MaxDegreeOfParallelism = graph.CalculationParams.MaxConcurrentProccess }, (lDestination, loopState) =>
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        loopState.Stop();
                    }

                    var kvp = new KeyValuePair<double, double>(lDestination.XCoord, lDestination.YCoord).Truncate();
                    var selectedFeatures = coordinations[kvp];
                    var mFeatures = new List<KeyValuePair<int, int>>();
                    // The segment is chosen as for origins: the nearest within
                    // MaxExternalConnectionDistance, with a motorway replaced by the nearest
                    // non-motorway segment whose link crosses no nearby motorway. Ties go to the
                    // later candidate.
                    foreach (var kvpSe in selectedFeatures)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            loopState.Stop();
                        }

                        var feature = features[kvpSe.Key];
                        if (feature.IsMotorway)
                        {
                            mFeatures.Add(kvpSe);
                        }

                        var p1 = graph.CalculationParams.NormalizeRoads ? feature.Vertices.First() : feature.Vertices[kvpSe.Value];
                        var p2 = graph.CalculationParams.NormalizeRoads ? feature.Vertices.Last() : feature.Vertices[kvpSe.Value + 1];
                        var distance = MultipleDistanceDijkstraHelper.NearestCrossPointAndDistanceToLineSegment(p1, p2, lDestination);

                        if (distance.Value > graph.CalculationParams.MaxExternalConnectionDistance)
                        {
                            continue;
                        }

                        var originSource = new OriginArcValue(distance.Value, distance.Key, p1, p2, feature.Speed(CalculationDirection.Inbound, graph.CalculationParams.SpeedColumn), feature.Speed(CalculationDirection.Outbound, graph.CalculationParams.SpeedColumn), feature.Direction, feature.IsMotorway, kvpSe.Key);
                        lock (Lock2)
                        {
                            if (inArcDistance.ContainsKey(lDestination) && inArcDistance[lDestination].Value < distance.Value)
                            {
                                continue;
                            }

                            inArcDistance[lDestination] = originSource;
                        }
                    }

                    var toMotorWay = false;
                    lock (Lock2)
                    {
                        if (inArcDistance.ContainsKey(lDestination) && inArcDistance[lDestination].IsMotorway)
                        {
                            inArcDistance.Remove(lDestination);
                            toMotorWay = true;
                        }
                    }

                    // No non-motorway candidate leaves the destination without a connector. It
                    // still gets a node below, so the search can seed it but cannot leave it.
                    if (toMotorWay)
                    {
                        var shortestDistance = double.MaxValue;
                        foreach (var kvpSe in selectedFeatures)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                loopState.Stop();
                            }

                            var feature = features[kvpSe.Key];
                            if (feature.IsMotorway)
                            {
                                continue;
                            }

                            var p1 = graph.CalculationParams.NormalizeRoads ? feature.Vertices.First() : feature.Vertices[kvpSe.Value];
                            var p2 = graph.CalculationParams.NormalizeRoads ? feature.Vertices.Last() : feature.Vertices[kvpSe.Value + 1];
                            var distance = MultipleDistanceDijkstraHelper.NearestCrossPointAndDistanceToLineSegment(p1, p2, lDestination);

                            if (distance.Value > graph.CalculationParams.MaxExternalConnectionDistance || distance.Value > shortestDistance)
                            {
                                continue;
                            }

                            var lineSegmentsAreCrossing = false;
                            foreach (var cp in mFeatures)
                            {
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    loopState.Stop();
                                }

                                var fCross = features[cp.Key];
                                var p1Cross = graph.CalculationParams.NormalizeRoads ? fCross.Vertices.First() : fCross.Vertices[cp.Value];
                                var p2Cross = graph.CalculationParams.NormalizeRoads ? fCross.Vertices.Last() : fCross.Vertices[cp.Value + 1];
                                lineSegmentsAreCrossing = MultipleDistanceDijkstraHelper.LineSegmentsAreCrossing(lDestination, distance.Key, p1Cross, p2Cross);
                                if (lineSegmentsAreCrossing)
                                {
                                    break;
                                }
                            }
                            if (lineSegmentsAreCrossing)
                            {
                                continue;
                            }

                            var originSource = new OriginArcValue(distance.Value, distance.Key, p1, p2, feature.Speed(CalculationDirection.Inbound, graph.CalculationParams.SpeedColumn), feature.Speed(CalculationDirection.Outbound, graph.CalculationParams.SpeedColumn), feature.Direction, feature.IsMotorway, kvpSe.Key);
                            shortestDistance = distance.Value;
                            lock (Lock2)
                            {
                                inArcDistance[lDestination] = originSource;
                            }
                        }
                    }

                    Interlocked.Decrement(ref toProcess);
                    var processedCnt = totalDestinationsCnt - toProcess;
                    // Step 1 fills the first half of this slice.
                    NotifierMethod(new ProgressNotifierParams(processedCnt, 4, "Making Graph: Adding destinations Step 1", (int)(start + processedCnt * slice * 0.5 / totalDestinationsCnt), totalDestinationsCnt, 7));

                    // Each destination's node, new or shared by position, maps back to the
                    // destination point. When several destinations share one truncated position,
                    // the map keeps whichever was written last, and Run reports that destination's
                    // id.
                    lock (Lock)
                    {
                        var idKvp = new KeyValuePair<double, double>(lDestination.XCoord, lDestination.YCoord).Truncate();
                        int nodeId;
                        if (!graph.PositionToNodeId.ContainsKey(idKvp))
                        {
                            graph.Nodes.Add(nodesCnt, new MDDNode());
                            graph.NodesCPDIds.Add(nodesCnt);
                            graph.PositionToNodeId.Add(idKvp, nodesCnt);
                            nodeId = nodesCnt++;
                        }
                        else
                        {
                            nodeId = graph.PositionToNodeId[idKvp];
                        }
                        graph.NodeIdToDestination[nodeId] = lDestination;
                        destinationNodeIds.Add(nodeId);
                    }
                });

                if (!loopResult.IsCompleted)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            var offNetworkSpeed = graph.CalculationParams.WalkSpeed / graph.CalculationParams.WalkVarianceWhenNotOnNetwork;
            var cnt = 0;
            // Step 2's total counts only destinations that found a segment.
            totalDestinationsCnt = inArcDistance.Count;
            inArcDistance.ForeachWithCancellation(pair =>
                    {
                        // destId is the destination's node id.
                        var destId = graph.PositionToNodeId[new KeyValuePair<double, double>(pair.Key.XCoord, pair.Key.YCoord).Truncate()];
                        var key = new KeyValuePair<PrivoraPoint, double>(pair.Value.Key, pair.Value.Value);
                        var p1 = pair.Value.P1;
                        var p2 = pair.Value.P2;
                        var inboundSpeed = pair.Value.InboundSpeed;
                        var outboundSpeed = pair.Value.OutboundSpeed;
                        var dir = pair.Value.Diretion;

                        var distance = key.Value;
                        // As with origins, connector time uses WalkSpeed /
                        // WalkVarianceWhenNotOnNetwork and its length is the raw distance, swapped
                        // for EarliestArrivalTime.
                        var walkDistanceOut = (float)(distance / offNetworkSpeed);
                        var walkDistanceIn = (float)distance;
                        if (graph.CalculationParams.CalculationType == CalculationType.EarliestArrivalTime)
                        {
                            var t = walkDistanceIn;
                            walkDistanceIn = walkDistanceOut;
                            walkDistanceOut = t;
                        }

                        // At a segment end, the destination node gets a link to the existing node
                        // in both lists, so the link runs from destination to network in either
                        // orientation.
                        if (key.Key == p1 || key.Key == p2)
                        {
                            var nodeId = graph.PositionToNodeId[new KeyValuePair<double, double>(key.Key.XCoord, key.Key.YCoord).Truncate()];
                            graph.Nodes[destId].Edges.Add(new KeyValuePair<int, EdgeValue>(nodeId, new EdgeValue(walkDistanceOut, walkDistanceIn)));
                            graph.Nodes[destId].TempEdge.Add(new KeyValuePair<int, EdgeValue>(nodeId, new EdgeValue(walkDistanceOut, walkDistanceIn)));
                        }

                        else
                        {
                            // Otherwise a cross node is created or reused at the truncated closest
                            // point and registered for link matching.
                            var np = new KeyValuePair<double, double>(key.Key.XCoord, key.Key.YCoord).Truncate();

                            int nodeId;
                            if (!graph.PositionToNodeId.ContainsKey(np))
                            {
                                graph.Nodes.Add(nodesCnt, new MDDNode());
                                graph.NodesCPDIds.Add(nodesCnt);
                                graph.PositionToNodeId.Add(np, nodesCnt);
                                nodeId = nodesCnt;
                                nodesCnt++;
                            }
                            else
                            {
                                nodeId = graph.PositionToNodeId[np];
                            }
                            AddToPointToFeature(graph, np, pair.Value.FeatureIndex);

                            // The split is the same as for origins: walkDistance is the p1 side,
                            // and lDistance − walkDistance is the p2 side.
                            var lDistance = p1.Distance(p2);
                            var walkDistance = p1.Distance(np.Key, np.Value);
                            graph.Nodes[destId].Edges.Add(new KeyValuePair<int, EdgeValue>(nodeId, new EdgeValue(walkDistanceOut, walkDistanceIn)));
                            graph.Nodes[destId].TempEdge.Add(new KeyValuePair<int, EdgeValue>(nodeId, new EdgeValue(walkDistanceOut, walkDistanceIn)));

                            var p1NodeId = graph.PositionToNodeId[p1.ToKVP()];
                            var p2NodeId = graph.PositionToNodeId[p2.ToKVP()];

                            var oneWay = graph.CalculationParams.IsWalkBaseRouting ||
                                         dir == RoadDirection.Bothway;
                            var indirectCostA = (float)(walkDistance / outboundSpeed);
                            var indirectCostB = (float)(walkDistance / inboundSpeed);
                            var indirectSecondCostA = (float)walkDistance;
                            var indirectSecondCostB = (float)walkDistance;
                            if (graph.CalculationParams.CalculationType == CalculationType.EarliestArrivalTime)
                            {
                                var t = indirectSecondCostA;
                                indirectSecondCostA = indirectCostA;
                                indirectCostA = t;

                                t = indirectSecondCostB;
                                indirectSecondCostB = indirectCostB;
                                indirectCostB = t;
                            }

                            var iDistance = (float)(lDistance - walkDistance);
                            if (iDistance < 0)
                                iDistance = float.Epsilon;
                            var direcCostA = (float)(iDistance / inboundSpeed);
                            var direcCostB = (float)(iDistance / outboundSpeed);
                            var direcSecondCostA = (float)(lDistance - walkDistance);
                            var direcSecondCostB = iDistance;
                            if (graph.CalculationParams.CalculationType == CalculationType.EarliestArrivalTime)
                            {
                                var t = direcSecondCostA;
                                direcSecondCostA = direcCostA;
                                direcCostA = t;

                                t = direcSecondCostB;
                                direcSecondCostB = direcCostB;
                                direcCostB = t;
                            }

                            var speedDirection = SpeedDirection.CarSpeed;
                            // Backward and two-way: the cross node gets a primary link to p1
                            // priced on the p1 side and a TempEdge link to p2 priced on the p2
                            // side. The restriction on p1 names p2 and the new node, through
                            // AddNewRestrictionTo.
                            if (oneWay || dir == RoadDirection.Backward)
                            {
                                graph.Nodes[nodeId].Edges.Add(new KeyValuePair<int, EdgeValue>(p1NodeId,
                                    new EdgeValue(indirectCostA, indirectSecondCostA, speedDirection, features[pair.Value.FeatureIndex].RoadLinkId)));
                                graph.Nodes[p1NodeId].AddNewRestrictionTo(p2NodeId, nodeId);
                                graph.Nodes[nodeId].TempEdge.Add(new KeyValuePair<int, EdgeValue>(p2NodeId,
                                    new EdgeValue(direcCostB, direcSecondCostB, speedDirection, features[pair.Value.FeatureIndex].RoadLinkId)));
                            }
                            // Forward and two-way: a primary link to p2 priced on the p2 side and
                            // a TempEdge link to p1 priced on the p1 side, with the restriction on
                            // p2. On a two-way feature this half is tagged ReverseCarSpeed.
                            if (oneWay || dir == RoadDirection.Forward)
                            {
                                if (dir == RoadDirection.Bothway)
                                    speedDirection = SpeedDirection.ReverseCarSpeed;
                                graph.Nodes[nodeId].Edges.Add(new KeyValuePair<int, EdgeValue>(p2NodeId,
                                    new EdgeValue(direcCostA, direcSecondCostA, speedDirection, features[pair.Value.FeatureIndex].RoadLinkId)));
                                graph.Nodes[p2NodeId].AddNewRestrictionTo(p1NodeId, nodeId);
                                graph.Nodes[nodeId].TempEdge.Add(new KeyValuePair<int, EdgeValue>(p1NodeId,
                                    new EdgeValue(indirectCostB, indirectSecondCostB, speedDirection, features[pair.Value.FeatureIndex].RoadLinkId)));
                            }

                            // If origins attached to this same segment, the destination's cross
                            // point is linked directly to each of them, priced by their distance
                            // apart. A pair on one segment then need not go out to an end node and
                            // back.
                            var key2 = new KeyValuePair<PrivoraPoint, PrivoraPoint>(p1, p2);
                            if (crossPointsOfEdge.ContainsKey(key2))
                            {
                                foreach (var point in crossPointsOfEdge[key2])
                                {
                                    cancellationToken.ThrowIfCancellationRequested();
                                    var pId = graph.PositionToNodeId[new KeyValuePair<double, double>(point.XCoord, point.YCoord).Truncate()];
                                    // l is the straight distance between the two cross points,
                                    // priced with the outbound speed; EarliestArrivalTime swaps
                                    // time and length as elsewhere.
                                    var l = (float)point.Distance(np.Key, np.Value);
                                    var indirectCost = (float)(l / outboundSpeed);
                                    var indirectSecondCost = l;
                                    if (graph.CalculationParams.CalculationType == CalculationType.EarliestArrivalTime)
                                    {
                                        var t = indirectSecondCost;
                                        indirectSecondCost = indirectCost;
                                        indirectCost = t;
                                    }

                                    // oneLine marks a pair whose direct link goes only into
                                    // TempEdge. Differences under 1e-8 are ignored, because
                                    // Math.Sign would give 0 and decide nothing.
                                    var oneLine = false;
                                    // Backward: TempEdge when the offset from the origin point to
                                    // the destination point has the same sign as p1 − p2 on X, or,
                                    // failing that, on Y.
                                    if (dir == RoadDirection.Backward)
                                    {
                                        if (Math.Abs(key.Key.XCoord - point.XCoord) > 0.00000001 &&
                                            Math.Sign(key.Key.XCoord - point.XCoord) * Math.Sign(p1.XCoord - p2.XCoord) > 0)
                                        {
                                            oneLine = true;
                                        }
                                        if (!oneLine && Math.Abs(key.Key.YCoord - point.YCoord) > 0.00000001 &&
                                            Math.Sign(key.Key.YCoord - point.YCoord) * Math.Sign(p1.YCoord - p2.YCoord) > 0)
                                        {
                                            oneLine = true;
                                        }
                                        if (oneLine)
                                        {
                                            graph.Nodes[nodeId].TempEdge.Add(new KeyValuePair<int, EdgeValue>(pId,
                                                new EdgeValue(indirectCost, indirectSecondCost, SpeedDirection.CarSpeed, features[pair.Value.FeatureIndex].RoadLinkId)));
                                            continue;
                                        }
                                    }

                                    // Forward: TempEdge when the offset has the opposite sign. For
                                    // example, with p1 (0,0), p2 (100,0) and the destination point
                                    // at (70,0), an origin point at (30,0) gives 40 × −100 < 0, so
                                    // TempEdge. One at (90,0) gives −20 × −100 > 0 with no Y
                                    // difference, so Edges.
                                    if (dir == RoadDirection.Forward)
                                    {
                                        if (Math.Abs(key.Key.XCoord - point.XCoord) > 0.00000001 &&
                                            Math.Sign(key.Key.XCoord - point.XCoord) * Math.Sign(p1.XCoord - p2.XCoord) < 0)
                                        {
                                            oneLine = true;
                                        }
                                        if (Math.Abs(key.Key.YCoord - point.YCoord) > 0.00000001 &&
                                            Math.Sign(key.Key.YCoord - point.YCoord) * Math.Sign(p1.YCoord - p2.YCoord) < 0)
                                        {
                                            oneLine = true;
                                        }
                                        if (oneLine)
                                        {
                                            graph.Nodes[nodeId].TempEdge.Add(new KeyValuePair<int, EdgeValue>(pId,
                                                new EdgeValue(indirectCost, indirectSecondCost, SpeedDirection.CarSpeed, features[pair.Value.FeatureIndex].RoadLinkId)));
                                            continue;
                                        }
                                    }

                                    // Two-way segments, and pairs not caught above, get the direct
                                    // link in the primary list.
                                    graph.Nodes[nodeId].Edges.Add(new KeyValuePair<int, EdgeValue>(pId,
                                        new EdgeValue(indirectCost, indirectSecondCost, SpeedDirection.CarSpeed, features[pair.Value.FeatureIndex].RoadLinkId)));
                                }
                            }

                        }

                        var ccnt = cnt;
                        cnt++;
                        // Step 2 fills the second half of the slice.
                        NotifierMethod(new ProgressNotifierParams(ccnt, 5, "Making Graph: Adding destinations Step 2", (int)(start + slice * 0.5 + cnt * slice * 0.5 / totalDestinationsCnt), totalDestinationsCnt, 7));
                    }, cancellationToken);
        }

        /// <summary>
        /// Make new graph for new <paramref name="cp"/> and <paramref name="features"/>
        /// </summary>
        public static DijkstraGraph MakeGraph(RoadCalculationParams cp, Dictionary<string, PrivoraFeature> features, List<PrivoraPoint> origins,
            List<PrivoraPoint> destinations, ProgressNotifier notifier, bool hasInternalProgressNotifier = false, float startProgess = 0, float progressSlice = 50, CancellationToken cancellationToken = default)
        {
            // Notifier and HasInternalProgressNotifier are static, so later calls see these
            // values. With an internal notifier, the progress range starts at 0 whatever
            // startProgess was passed.
            Notifier = notifier;
            HasInternalProgressNotifier = hasInternalProgressNotifier;
            if(HasInternalProgressNotifier)
                startProgess = 0;
            var graph = new DijkstraGraph() { CalculationParams = cp, Origins = origins, Destinations = destinations };

            // Splits the progress range into per-step starts and sizes. Below, the Value side
            // supplies each step's start and the Key side its size.
            var slices = MultipleDistanceDijkstraHelper.FindProgressSlices(startProgess, progressSlice, cp.IsWalkBaseRouting,
                features.Count, graph.Origins.Count, graph.Destinations.Count);

            // values fixes the feature order. Feature indexes stored in the graph and in the
            // spatial lookup are positions in this list, and the destination step gets a list
            // built from the same dictionary again.
            var values = features.Values.ToList();
            MultipleDistanceDijkstraHelper.ChangeThePositionOfVertices(values, cancellationToken);
            // Creates road nodes with dense ids from 0 and returns the spatial lookup of segments
            // that the origin and destination steps query.
            var coordinations = AddFeaturesToGraph(graph, values, slices.Value.AddFeatures, slices.Key.AddFeatures, cancellationToken);

            Memory.ReEvaluateWorkingSet();
            // Turn and entry restrictions are skipped for walk-based routing, while grade
            // separations apply in every mode. Both run before origins and destinations are added,
            // so they see only road nodes.
            if (!cp.IsWalkBaseRouting)
                AddRestrictions(graph, features, slices.Value.AddRestriction, slices.Key.AddRestriction, cancellationToken);
            AddGradeSeparationRestrictionToGraph(graph, values, slices.Value.AddGradeSeparation, slices.Key.AddGradeSeparation, cancellationToken);
            // Origins come before destinations, because the destination step reads the cross-point
            // map returned here.
            var crossPointsOfEdge = AddOriginsToGraphMt(graph, values, coordinations, slices.Value.AddOrigins, slices.Key.AddOrigins, cancellationToken);
            Memory.ReEvaluateWorkingSet();
            AddDestinationsToGraphMt(graph, features.Select(f => f.Value).ToList(), crossPointsOfEdge, coordinations, slices.Value.AddDestination, slices.Key.AddDestination, cancellationToken);
            Memory.ReEvaluateWorkingSet();

            // Reverse map from node id to truncated coordinate, taken after every node exists.
            graph.NodeIdToCoordination = graph.PositionToNodeId.ToDictionary(x => x.Value, x => x.Key);
            // For inbound calculations the primary and TempEdge lists are swapped, using the
            // mirrored links added in the steps above.
            if (cp.CalculationDirection == CalculationDirection.Inbound)
            {
                MultipleDistanceDijkstraHelper.ExchangeTempAndPrimaryInGraph(graph, cancellationToken);
            }

            // Reports the end of this range, startProgess + progressSlice.
            NotifierMethod(new ProgressNotifierParams(1, 6, "Making Graph Finished!", (int)(progressSlice + startProgess), 1, 7));
            return graph;
        }

        /// <summary>
        /// Removes from cp.Features every feature whose inbound and outbound speeds in SpeedColumn
        /// are both 0, and returns how many were removed. A feature with speed in one direction
        /// only stays. The keys are copied with ToList first, so removing entries does not disturb
        /// the enumeration.
        /// </summary>
        public static int RemoveExtraFeatures(RoadCalculationParams cp, CancellationToken cancellationToken)
        {
            var numberOfRemoveItems = 0;
            cp.Features.Keys.ToList().Select(key => new {key, feature = cp.Features[key]})
                .Where(a => a.feature.Speed(CalculationDirection.Inbound, cp.SpeedColumn) == 0 &&
                            a.feature.Speed(CalculationDirection.Outbound, cp.SpeedColumn) == 0)
                .Select(a => a.key).ForeachWithCancellation(featureKey =>
            {
                cp.Features.Remove(featureKey);
                numberOfRemoveItems++;
            }, cancellationToken);
            return numberOfRemoveItems;
        }

        /// <summary>
        /// Blocks passage through the intersection node between the two features in both
        /// directions. Each feature's neighbour is its far end with NormalizeRoads, otherwise the
        /// vertex next to the intersection. A restriction pair (a, b) on node x stops
        /// RecalculateCpd from moving to b after arriving at x from a.
        /// </summary>
        private static void AddNoTurnRestrictionGradeSeparationToGraph(DijkstraGraph graph, PrivoraFeature feature1,
            PrivoraFeature feature2, KeyValuePair<double, double> restrictionPointKVP)
        {
            var feature1SKey = feature1.Vertices[0].ToKVP();
            var feature1EKey = feature1.Vertices[feature1.Vertices.Count - 1].ToKVP();
            var feature2SKey = feature2.Vertices[0].ToKVP();
            var feature2EKey = feature2.Vertices[feature2.Vertices.Count - 1].ToKVP();

            var xId = graph.PositionToNodeId[restrictionPointKVP];
            var sfId = feature1SKey.Equals(restrictionPointKVP)
                ? (graph.CalculationParams.NormalizeRoads
                    ? graph.PositionToNodeId[feature1EKey]
                    : graph.PositionToNodeId[feature1.Vertices[1].ToKVP()])
                : (graph.CalculationParams.NormalizeRoads
                    ? graph.PositionToNodeId[feature1SKey]
                    : graph.PositionToNodeId[feature1.Vertices[feature1.Vertices.Count - 2].ToKVP()]);
            var efId = feature2SKey.Equals(restrictionPointKVP)
                ? (graph.CalculationParams.NormalizeRoads
                    ? graph.PositionToNodeId[feature2EKey]
                    : graph.PositionToNodeId[feature2.Vertices[1].ToKVP()])
                : (graph.CalculationParams.NormalizeRoads
                    ? graph.PositionToNodeId[feature2SKey]
                    : graph.PositionToNodeId[feature2.Vertices[feature2.Vertices.Count - 2].ToKVP()]);

            lock (Lock)
            {
                graph.Nodes[xId].Restrictions.Add(new KeyValuePair<int, int>(efId, sfId));
                graph.Nodes[xId].Restrictions.Add(new KeyValuePair<int, int>(sfId, efId));
            }
        }

        /// <summary>
        /// Adds one pair at the node the two features share: after arriving from the second
        /// feature's neighbour, the search may not continue to the main feature's neighbour.
        /// Without an explicit point, a one-way main feature uses its end when Backward and its
        /// start otherwise. Other features use the endpoint they share with the second feature,
        /// compared by string form, and no shared endpoint means nothing is added.
        /// </summary>
        private static void AddNoTurnRestrictionToGraph(DijkstraGraph graph, PrivoraFeature mainFeature, PrivoraFeature secondFeature, PrivoraPoint restrictionPoint = null)
        {
            var fStart = mainFeature.Vertices[0];
            var fEnd = mainFeature.Vertices[mainFeature.Vertices.Count - 1];
            var secondStart = secondFeature.Vertices[0];
            var secondEnd = secondFeature.Vertices[secondFeature.Vertices.Count - 1];

            if (restrictionPoint == null)
            {
                if (mainFeature.IsOneway)
                {
                    restrictionPoint = mainFeature.Direction == RoadDirection.Backward ? fEnd : fStart;
                }
                else if (fStart.ToString() == secondStart.ToString() || fStart.ToString() == secondEnd.ToString())
                {
                    restrictionPoint = fStart;
                }
                else if (fEnd.ToString() == secondStart.ToString() || fEnd.ToString() == secondEnd.ToString())
                {
                    restrictionPoint = fEnd;
                }
                else { return; }
            }

            var xId = graph.PositionToNodeId[restrictionPoint.ToKVP()];
            // The main feature's neighbour is its far end with NormalizeRoads, else the vertex
            // next to the restriction point; the second feature's neighbour is found the same way.
            var sfId = mainFeature.Vertices[0].HasSameCoordinationWith(restrictionPoint, 0) ? (graph.CalculationParams.NormalizeRoads ? graph.PositionToNodeId[fEnd.ToKVP()] : graph.PositionToNodeId[mainFeature.Vertices[1].ToKVP()]) : (graph.CalculationParams.NormalizeRoads ? graph.PositionToNodeId[fStart.ToKVP()] : graph.PositionToNodeId[mainFeature.Vertices[mainFeature.Vertices.Count - 2].ToKVP()]);
            var ofId = secondFeature.Vertices[0].HasSameCoordinationWith(restrictionPoint, 0) ? (graph.CalculationParams.NormalizeRoads ? graph.PositionToNodeId[secondEnd.ToKVP()] : graph.PositionToNodeId[secondFeature.Vertices[1].ToKVP()]) : (graph.CalculationParams.NormalizeRoads ? graph.PositionToNodeId[secondStart.ToKVP()] : graph.PositionToNodeId[secondFeature.Vertices[secondFeature.Vertices.Count - 2].ToKVP()]);
            lock (Lock)
            {
                graph.Nodes[xId].Restrictions.Add(new KeyValuePair<int, int>(ofId, sfId));
            }
        }

        /// <summary>
        /// Allows only one continuation. Every node with an edge into the shared node, except the
        /// two features' neighbours, gets a pair forbidding it to continue to the main feature's
        /// neighbour, so only arrival from the second feature may go on there. This scans every
        /// node's Edges, so its cost grows with graph size, and with no shared endpoint it returns
        /// without change.
        /// </summary>
        private static void AddMandatoryTurnRestrictionToGraph(DijkstraGraph graph, PrivoraFeature mainFeature, PrivoraFeature secondFeature)
        {
            var fStart = mainFeature.Vertices[0];
            var fEnd = mainFeature.Vertices[mainFeature.Vertices.Count - 1];
            var secondStart = secondFeature.Vertices[0];
            var secondEnd = secondFeature.Vertices[secondFeature.Vertices.Count - 1];
            PrivoraPoint restrictionPoint;
            if (fStart.ToString() == secondStart.ToString() || fStart.ToString() == secondEnd.ToString())
            {
                restrictionPoint = fStart;
            }
            else if (fEnd.ToString() == secondStart.ToString() || fEnd.ToString() == secondEnd.ToString())
            {
                restrictionPoint = fEnd;
            }
            else { return; }

            var xId = graph.PositionToNodeId[restrictionPoint.ToKVP()];
            var sfId = mainFeature.Vertices[0].HasSameCoordinationWith(restrictionPoint, 0) ? (graph.CalculationParams.NormalizeRoads ? graph.PositionToNodeId[fEnd.ToKVP()] : graph.PositionToNodeId[mainFeature.Vertices[1].ToKVP()]) : (graph.CalculationParams.NormalizeRoads ? graph.PositionToNodeId[fStart.ToKVP()] : graph.PositionToNodeId[mainFeature.Vertices[mainFeature.Vertices.Count - 2].ToKVP()]);
            var ofId = secondFeature.Vertices[0].HasSameCoordinationWith(restrictionPoint, 0) ? (graph.CalculationParams.NormalizeRoads ? graph.PositionToNodeId[secondEnd.ToKVP()] : graph.PositionToNodeId[secondFeature.Vertices[1].ToKVP()]) : (graph.CalculationParams.NormalizeRoads ? graph.PositionToNodeId[secondStart.ToKVP()] : graph.PositionToNodeId[secondFeature.Vertices[secondFeature.Vertices.Count - 2].ToKVP()]);

            var nIds = graph.Nodes
                    .Where(node => node.Key != sfId && node.Key != ofId && node.Value.Edges.Any(e => e.Key == xId))
                    .Select(node => new KeyValuePair<int, int>(node.Key, sfId))
                    .ToList();

            lock (Lock)
                graph.Nodes[xId].Restrictions.AddRange(nIds);
        }

        /// <summary>
        /// Uses the feature's first and last vertices as idA and idB. With Left, pairs on idA's
        /// node stop a search that arrived from idB from continuing to any other neighbour of idA;
        /// otherwise the same is done on idB's node. Pairs already present are not added again.
        /// </summary>
        private static void AddNoEntryRestrictionToGraph(DijkstraGraph graph, PrivoraFeature feature, Orientation effectedHead)
        {
            var idA = graph.PositionToNodeId[feature.Vertices[0].ToKVP()];
            var idB = graph.PositionToNodeId[feature.Vertices[feature.Vertices.Count - 1].ToKVP()];

            if (effectedHead == Orientation.Left)
            {
                lock (Lock)
                {
                    var restrictions = graph.Nodes[idA].Edges
                        .Where(e => idB != e.Key && !graph.Nodes[idA].Restrictions.Any(r => r.Key == idB && r.Value == e.Key))
                        .Select(e => new KeyValuePair<int, int>(idB, e.Key)).ToList();
                    graph.Nodes[idA].Restrictions.AddRange(restrictions);
                }
            }
            else
            {
                lock (Lock)
                {
                    var restrictions = graph.Nodes[idB].Edges
                        .Where(e => idA != e.Key && !graph.Nodes[idB].Restrictions.Any(r => r.Key == idA && r.Value == e.Key))
                        .Select(e => new KeyValuePair<int, int>(idA, e.Key)).ToList();
                    graph.Nodes[idB].Restrictions.AddRange(restrictions);
                }
            }
        }

        /// <summary>
        /// Collects every feature end marked with a non-zero grade-separation value (A for the
        /// first vertex, B for the last), keeping each point once, then processes the points in
        /// parallel.
        /// </summary>
        private static void AddGradeSeparationRestrictionToGraph(DijkstraGraph graph, List<PrivoraFeature> features,
            float start, float slice, CancellationToken cancellationToken)
        {
            var points = new HashSet<KeyValuePair<double, double>>();
            foreach (var feature in features.WithCancellation(cancellationToken))
            {
                if (feature.AGradeSeparation != 0)
                {
                    var intersectionPoint = feature.Vertices[0].ToKVP();
                    if (!points.Contains(intersectionPoint))
                    {
                        points.Add(intersectionPoint);
                    }    
                }
                if (feature.BGradeSeparation != 0)
                {
                    var intersectionPoint = feature.Vertices[feature.Vertices.Count - 1].ToKVP();
                    if (!points.Contains(intersectionPoint))
                    {
                        points.Add(intersectionPoint);
                    }    
                }
            }

            var total = points.Count;
            var cnt = 0;
            var po = new ParallelOptions
            {
                CancellationToken = cancellationToken,
                MaxDegreeOfParallelism = graph.CalculationParams.MaxConcurrentProccess
            };
            // Inside the body, cancellation from this call's token is swallowed. Parallel.ForEach,
            // given the same token in ParallelOptions, then throws OperationCanceledException
            // itself, while other cancellations propagate.
            Parallel.ForEach(points, po, (intersectionPoint) =>
            {
                try
                {
                    AddOneNodeGradeSeparation(graph, features, intersectionPoint, cancellationToken);

                    // cnt is incremented inside the lock, so each point reports a distinct count.
                    lock (Notifier)
                    {
                        NotifierMethod(new ProgressNotifierParams(++cnt, 2, "Making Graph: Adding grade separation", (int)(start + cnt * slice / total), total, 7));
                    }
                }
                catch (OperationCanceledException e)
                {
                    if (e.CancellationToken != cancellationToken)
                    {
                        throw;
                    }
                }
            });
        }

        /// <summary>
        /// Turns each feature into edges between nodes keyed by truncated coordinates, assigning
        /// ids 0, 1, 2 and so on in first-seen order. Later steps take graph.Nodes.Count as the
        /// next free id, which relies on that density. Every segment is also registered in the
        /// returned spatial lookup with its feature and segment index.
        /// </summary>
        private static LooseCoordination<KeyValuePair<int, int>> AddFeaturesToGraph(DijkstraGraph graph, ICollection<PrivoraFeature> features, float start, float slice, CancellationToken cancellationToken = default)
        {
            // The lookup's parameter is MaxExternalConnectionDistance × √2.1, truncated to an int;
            // for example, 100 gives 144.
            var coordinations = new LooseCoordination<KeyValuePair<int, int>>((int)(graph.CalculationParams.MaxExternalConnectionDistance * Math.Sqrt(2.1)));
            var i = 0;
            // Starts at -1 and is incremented first, so it equals the feature's position in the
            // list.
            var featureIndex = -1;
            var total = features.Count;

            features.ForeachWithCancellation(feature =>
                    {
                        featureIndex++;
                        // In walk-based routing, motorways get zero walk and cycle speeds, which
                        // makes their costs infinite when SpeedColumn selects one of those speeds.
                        if (feature.IsMotorway && graph.CalculationParams.IsWalkBaseRouting)
                        {
                            feature.WalkSpeed = 0;
                            feature.ReverseWalkSpeed = 0;
                            feature.CycleSpeed = 0;
                            feature.ReverseCycleSpeed = 0;
                        }

                        var lSpeedA = feature.Speed(CalculationDirection.Inbound, graph.CalculationParams.SpeedColumn);
                        var lSpeedB = feature.Speed(CalculationDirection.Outbound, graph.CalculationParams.SpeedColumn);

                        var vertices = new List<PrivoraPoint>();
                        // NormalizeRoads keeps only the two ends, so a feature becomes one edge
                        // whose length is feature.Length rather than the straight distance between
                        // them.
                        if (!graph.CalculationParams.NormalizeRoads)
                        {
                            vertices = feature.Vertices;
                        }
                        else
                        {
                            vertices.Add(feature.Vertices.First());
                            vertices.Add(feature.Vertices.Last());
                        }

                        for (var index = 0; index < vertices.Count - 1; index++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            var kvpA = vertices[index];
                            var kvpB = vertices[index + 1];
                            var lDistance = graph.CalculationParams.NormalizeRoads ? feature.Length : kvpA.Distance(kvpB);
                            // Cost is time (length / speed) and the second cost is length. At
                            // speed 0 the time is infinite and the length is set to infinity too,
                            // so a closed direction stays closed after the EarliestArrivalTime
                            // swap. For example, length 100 at speed 10 gives 10 and 100, while at
                            // speed 0 both are infinite.
                            var lCostA = (float)(lDistance / lSpeedA);
                            var lCostB = (float)(lDistance / lSpeedB);
                            var lSecondCostA = float.IsInfinity(lCostA) ? lCostA : (float) lDistance;
                            var lSecondCostB = float.IsInfinity(lCostB) ? lCostB : (float) lDistance;
                            if (graph.CalculationParams.CalculationType == CalculationType.EarliestArrivalTime)
                            {
                                var t = lSecondCostA;
                                lSecondCostA = lCostA;
                                lCostA = t;
                                var tt = lSecondCostB;
                                lSecondCostB = lCostB;
                                lCostB = tt;
                            }

                            var kvp11 = kvpA.ToKVP();
                            AddToPointToFeature(graph, kvp11, featureIndex);
                            int aId;
                            if (!graph.PositionToNodeId.ContainsKey(kvp11))
                            {
                                graph.PositionToNodeId.Add(kvp11, i);
                                aId = i;
                                i++;
                            }
                            else
                            {
                                aId = graph.PositionToNodeId[kvp11];
                            }


                            var kvp22 = new KeyValuePair<double, double>(kvpB.XCoord, kvpB.YCoord).Truncate();
                            AddToPointToFeature(graph, kvp22, featureIndex);
                            int bId;
                            if (!graph.PositionToNodeId.ContainsKey(kvp22))
                            {
                                graph.PositionToNodeId.Add(kvp22, i);
                                bId = i;
                                i++;
                            }
                            else
                            {
                                bId = graph.PositionToNodeId[kvp22];
                            }


                            // A node is created only once, and each new node is listed in
                            // NodesCPDIds so that searches allocate a label list for it.
                            if (!graph.Nodes.ContainsKey(aId))
                            {
                                graph.Nodes.Add(aId, new MDDNode());
                                graph.NodesCPDIds.Add(aId);
                            }

                            if (!graph.Nodes.ContainsKey(bId))
                            {
                                graph.Nodes.Add(bId, new MDDNode());
                                graph.NodesCPDIds.Add(bId);
                            }

                            // oneWay is true when both directions are allowed, that is, in
                            // walk-based routing or on a feature not marked one-way.
                            var oneWay = graph.CalculationParams.IsWalkBaseRouting ||
                                         !feature.IsOneway;
                            var speedDirection = SpeedDirection.CarSpeed;
                            // Backward or two-way: b→a goes into Edges and the mirror a→b into
                            // TempEdge, both with the B-direction costs, so swapping the lists
                            // reverses this link.
                            if (oneWay || feature.Direction == RoadDirection.Backward)
                            {
                                graph.Nodes[bId].Edges.Add(new KeyValuePair<int, EdgeValue>(aId,
                                    new EdgeValue(lCostB, lSecondCostB, speedDirection, feature.RoadLinkId)));
                                graph.Nodes[aId].TempEdge.Add(new KeyValuePair<int, EdgeValue>(bId,
                                    new EdgeValue(lCostB, lSecondCostB, speedDirection, feature.RoadLinkId)));
                            }

                            // Forward or two-way: a→b goes into Edges and b→a into TempEdge with
                            // the A-direction costs. On a two-way feature this half is tagged
                            // ReverseCarSpeed.
                            if (oneWay || feature.Direction == RoadDirection.Forward)
                            {
                                if (!feature.IsOneway)
                                    speedDirection = SpeedDirection.ReverseCarSpeed;
                                graph.Nodes[aId].Edges.Add(new KeyValuePair<int, EdgeValue>(bId,
                                    new EdgeValue(lCostA, lSecondCostA, speedDirection, feature.RoadLinkId)));
                                graph.Nodes[bId].TempEdge.Add(new KeyValuePair<int, EdgeValue>(aId,
                                    new EdgeValue(lCostA, lSecondCostA, speedDirection, feature.RoadLinkId)));
                            }


                            // The payload's second value is the segment's first-vertex index,
                            // which the origin and destination steps use to read vertices index
                            // and index + 1.
                            coordinations.AddEdge(kvp11, kvp22,
                                new KeyValuePair<int, int>(featureIndex, index), cancellationToken);
                        }

                        NotifierMethod(new ProgressNotifierParams(featureIndex, 1, "Making Graph: Adding features to graph", (int)(start + featureIndex * slice / total), total, 7));
                    },
                    cancellationToken);

            return coordinations;
        }

        /// <summary>
        /// Returns false if any requested origin or destination has coordinates not found among the
        /// graph's own origins or destinations. Ids are not compared, and empty or duplicate inputs
        /// pass.
        /// </summary>
        private static bool CheckOdPairs(DijkstraGraph graph, IEnumerable<PrivoraPoint> origins, IEnumerable<PrivoraPoint> destinations)
        {
            if (origins.Select(o => o.ToKVP()).Except(graph.Origins.Select(o => o.ToKVP())).Any())
            {
                return false;
            }
            if (destinations.Select(o => o.ToKVP()).Except(graph.Destinations.Select(o => o.ToKVP())).Any())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Seeds one label per destination and searches until every requested origin is settled or
        /// costs pass MaxJourneyCost. It then builds one result per requested origin id from that
        /// origin's best label. An origin with no label, or whose best cost is above
        /// MaxJourneyCost, gets a result with only OriginId set.
        /// </summary>
        private static IEnumerable<MDResult> Run(DijkstraGraph graph, IDictionary<int, List<CostParentDestination>> nodesCpd, 
            ICollection<int> originIds, IEnumerable<PrivoraPoint> destinations, CancellationToken cancellationToken = default)
        {
            var heap = AddDestinationIds(nodesCpd, destinations.Select(e => graph.PositionToNodeId[new KeyValuePair<double, double>(e.XCoord, e.YCoord).Truncate()]).ToList(), cancellationToken);
            // Requested ids missing from OriginToNodeId drop out of the stop condition, and
            // origins that share a node collapse into one entry.
            var originNodeIds = new HashSet<int>(graph.OriginToNodeId.Where(o => originIds.Contains(o.Key)).Select(d => d.Value));
            RecalculateCpd(graph, nodesCpd, originNodeIds, heap, cancellationToken);

            var results = new List<MDResult>();

            // One result per requested id, in the collection's order, including unreachable
            // origins.
            originIds.ForeachWithCancellation(originId =>
            {
                var result = new MDResult();

                var originNodeId = graph.OriginToNodeId[originId];

                result.OriginId = originId;
                // BestCPDId chooses among the node's labels, and -1 means there is none.
                var p = MultipleDistanceDijkstraHelper.BestCPDId(nodesCpd[originNodeId]);
                if (p != -1)
                {
                    var cpd = nodesCpd[originNodeId][p];
                    if (cpd.CostToNearestDestination <= graph.CalculationParams.MaxJourneyCost)
                    {
                        result.DestinationId = graph.NodeIdToDestination[cpd.DestinationId].Id;
                        // Which cost is time depends on CalculationType, following the swap made
                        // when edges were built: for FastestPath the first cost is time, otherwise
                        // the second cost is.
                        if (graph.CalculationParams.CalculationType == CalculationType.FastestPath)
                        {
                            result.TotalJourneyTime = cpd.CostToNearestDestination;
                            result.TotalJourneyDistance = cpd.SecondCostToNearestDestination;
                        }
                        else
                        {
                            result.TotalJourneyTime = cpd.SecondCostToNearestDestination;
                            result.TotalJourneyDistance = cpd.CostToNearestDestination;
                        }
                    }
                }

                results.Add(result);

            }, cancellationToken);

            return results;
        }

        /// <summary>
        /// A label-setting search from the seeded destinations. A node may hold several labels, at
        /// most one per parent node, because turn restrictions depend on where the search arrived
        /// from. Heap entries are (node id, label index) ordered by cost. The search stops when
        /// every origin node has been popped or a popped cost exceeds MaxJourneyCost.
        /// </summary>
        private static void RecalculateCpd(DijkstraGraph graph, IDictionary<int, List<CostParentDestination>> nodesCpd,
            ICollection<int> originNodeIds, MinHeapGeneric<KeyValuePair<int, int>> heap, CancellationToken cancellationToken = default)
        {
            while (!heap.Empty() && originNodeIds.Any())
            {
                cancellationToken.ThrowIfCancellationRequested();
                var top = heap.PopMinItem();
                var currentNodeId = top.Key.Key;
                // Popping any label of an origin node settles that origin. When the last origin is
                // popped, the search returns without expanding it.
                originNodeIds.Remove(currentNodeId);
                if (!originNodeIds.Any()) { return; }

                var cpdId = top.Key.Value;
                var node = graph.Nodes[currentNodeId];
                var cpd = nodesCpd[currentNodeId][cpdId];
                // Heap order means every later entry costs at least as much, so the whole search
                // can stop here.
                if (top.Value > graph.CalculationParams.MaxJourneyCost)
                {
                    return;
                }

                foreach (var kVp in graph.Nodes[currentNodeId].Edges)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var edgeId = kVp.Key;
                    // The search never steps straight back to the parent, and it skips any
                    // (parent, next) pair listed in this node's restrictions.
                    if (cpd.ParentId == edgeId || node.Restrictions.Contains(new KeyValuePair<int, int>(cpd.ParentId, edgeId)))
                        continue;
                    // Labels are unique per parent, so the label this node would produce on the
                    // neighbour is found by parent id.
                    var nCpd = nodesCpd[edgeId].Find(c => c.ParentId == currentNodeId);
                    if (nCpd == null)
                    {
                        // A new label extends both costs by the edge, inherits the destination,
                        // and stores the parent's label index as CPDIdOfParent before being pushed
                        // at its new cost.
                        nodesCpd[edgeId].Add(new CostParentDestination(cpd.CostToNearestDestination + kVp.Value.Cost, currentNodeId, cpd.DestinationId, cpdId, cpd.SecondCostToNearestDestination + kVp.Value.SecondCost));
                        heap.Add(new KeyValuePair<int, int>(edgeId, nodesCpd[edgeId].Count - 1), cpd.CostToNearestDestination + kVp.Value.Cost);
                    }
                    else if (!nCpd.Met &&
                             nCpd.CostToNearestDestination > cpd.CostToNearestDestination + kVp.Value.Cost)
                    {
                        // Finds the same label's index for the new heap entry; because a parent
                        // appears at most once, this matches nCpd.
                        var id = -1;
                        for (var i = 0; i < nodesCpd[edgeId].Count; i++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            if (nodesCpd[edgeId][i].ParentId == currentNodeId)
                                id = i;
                        }
                        nCpd.CostToNearestDestination = cpd.CostToNearestDestination + kVp.Value.Cost;
                        nCpd.SecondCostToNearestDestination = cpd.SecondCostToNearestDestination + kVp.Value.SecondCost;
                        nCpd.CPDIdOfParent = cpdId;
                        nCpd.DestinationId = cpd.DestinationId;
                        heap.Add(new KeyValuePair<int, int>(edgeId, id), cpd.CostToNearestDestination + kVp.Value.Cost);
                    }
                }
                // Marks the label final, so later, costlier paths cannot overwrite it.
                cpd.Met = true;
            }
        }

        /// <summary>
        /// Gives each destination node a zero-cost label with no parent, whose DestinationId is its
        /// own node id, and pushes it at cost 0. The entry's index 0 assumes the node's list was
        /// empty, which holds for the fresh dictionaries callers pass.
        /// </summary>
        private static MinHeapGeneric<KeyValuePair<int, int>> AddDestinationIds(IDictionary<int, List<CostParentDestination>> nodesCpd,
            IEnumerable<int> destinationIds, CancellationToken cancellationToken = default)
        {
            var heap = new MinHeapGeneric<KeyValuePair<int, int>>();
            destinationIds.ForeachWithCancellation(d =>
            {
                nodesCpd[d].Add(new CostParentDestination(0f, -1, d, -1, 0));
                heap.Add(new KeyValuePair<int, int>(d, 0), 0);
            }, cancellationToken);
            return heap;
        }

        /// <summary>
        /// Finds every feature that starts or ends at the point, together with the grade value of
        /// that end, and restricts passage between each pair whose values differ. For example,
        /// values 0, 0 and 1 restrict the first two features against the third but not against each
        /// other. A feature with both ends at the point counts once, with its A value, and all
        /// features are scanned for each point.
        /// </summary>
        private static void AddOneNodeGradeSeparation(DijkstraGraph graph, IEnumerable<PrivoraFeature> features, 
            KeyValuePair<double, double> intersectionPoint, CancellationToken cancellationToken)
        {
            var fWithPoint = new List<(PrivoraFeature feature, int gradeSeparation)>();

            foreach (var feature in features.WithCancellation(cancellationToken))
            {
                var lStartKVP = feature.Vertices[0].ToKVP();
                if (lStartKVP.Equals(intersectionPoint))
                {
                    fWithPoint.Add((feature, feature.AGradeSeparation));
                    continue;
                }

                var lEndKVP = feature.Vertices[feature.Vertices.Count - 1].ToKVP();
                if (lEndKVP.Equals(intersectionPoint))
                {
                    fWithPoint.Add((feature, feature.BGradeSeparation));
                }
            }

            for (var lFeatureIndex = 0; lFeatureIndex < fWithPoint.Count; lFeatureIndex++)
            {
                var (feature, lGradeSep) = fWithPoint[lFeatureIndex];
                for (var lNextFeatureIndex = lFeatureIndex + 1; lNextFeatureIndex < fWithPoint.Count; lNextFeatureIndex++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var (nextFeature, lNextGradeSep) = fWithPoint[lNextFeatureIndex];
                    if (lGradeSep == lNextGradeSep)
                    {
                        continue;
                    }

                    AddNoTurnRestrictionGradeSeparationToGraph(graph, feature, nextFeature, intersectionPoint);
                }
            }
        }

        /// <summary>
        /// Applies each feature's listed restrictions in parallel: NoEntry, the four no-turn
        /// instructions, and the two forward or only-turn instructions. Other instructions are
        /// ignored, as is a turn instruction whose second link id is missing from features. The
        /// helpers take Lock when writing restrictions.
        /// </summary>
        private static void AddRestrictions(DijkstraGraph graph, IDictionary<string, PrivoraFeature> features, float start, float slice, CancellationToken cancellationToken = default)
        {
            var cnt = 0;
            // total counts only features with restrictions, matching the loop, so progress reaches
            // the full slice.
            var total = features.Count(f => f.Value.Restrictions.Any());
            var po = new ParallelOptions { MaxDegreeOfParallelism = graph.CalculationParams.MaxConcurrentProccess };
            var loopResult = Parallel.ForEach(features.Where(f => f.Value.Restrictions.Any()), po, (feature, loopState) =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    loopState.Stop();
                }

                foreach (var restriction in feature.Value.Restrictions)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        loopState.Stop();
                    }
                    switch (restriction.Instruction)
                    {
                        case Instruction.NoEntry:
                            AddNoEntryRestrictionToGraph(graph, feature.Value, restriction.EffectedHead);
                            break;

                        case Instruction.DoNotTurnLeft:
                        case Instruction.DoNotTurnRight:
                        case Instruction.DoNotTurnBack:
                        case Instruction.DoNotTurnAround:
                            if (features.ContainsKey(restriction.SecondLinkId))
                            {
                                AddNoTurnRestrictionToGraph(graph, feature.Value, features[restriction.SecondLinkId]);
                            }
                            break;

                        case Instruction.GoForward:
                        case Instruction.GoForwardOrOnlyTurn:
                            if (features.ContainsKey(restriction.SecondLinkId))
                            {
                                AddMandatoryTurnRestrictionToGraph(graph, feature.Value, features[restriction.SecondLinkId]);
                            }
                            break;
                    }
                }

                Interlocked.Increment(ref cnt);
                NotifierMethod(new ProgressNotifierParams(cnt, 2, "Making Graph: Adding restrictions", (int)(start + cnt * slice / total), total, 7));

            });

            if (!loopResult.IsCompleted)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Records which features touch a coordinate, and only when ReturnRoadToids is set; each
        /// index is stored once per point. FindFeatureWhichHasBeenUsed reads this map. It takes no
        /// lock, and every caller here runs it from sequential code.
        /// </summary>
        private static void AddToPointToFeature(DijkstraGraph graph, KeyValuePair<double, double> pointValue, int featureIndex)
        {
            if (!graph.CalculationParams.ReturnRoadToids)
            {
                return;
            }

            if (!graph.PointToFeature.ContainsKey(pointValue))
            {
                graph.PointToFeature.Add(pointValue, new List<int>() { featureIndex });
                return;
            }

            if (!graph.PointToFeature[pointValue].Contains(featureIndex))
            {
                graph.PointToFeature[pointValue].Add(featureIndex);
            }
        }
    }
}
