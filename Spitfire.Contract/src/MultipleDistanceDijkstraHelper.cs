/*
 * Gathers static helpers around a multi-destination Dijkstra search over road and public-transport
 * graphs. They cover plane geometry for snapping points to segments and testing segment crossings,
 * rebuilding a route from the per-node cost, parent and destination lists a search leaves behind,
 * flipping a graph's direction, pairing origins with destinations by straight-line distance,
 * choosing a bus entry at a stop node, and sizing thread counts and progress slices. The methods
 * keep no shared state and each works only on the graph, lists and points passed in.
 * OriginDestinationResult and NodeSetToFileWriter both pick a node's cheapest entry through
 * BestCPDId, and OriginDestinationResult renumbers its rows differently once
 * ExchangeTempAndPrimaryInGraph has flipped the graph's IsReverse flag. The geometry methods build
 * on each other: LineSegmentsAreCrossing uses the parallel test, the y-intercept and
 * IsLinePointInLineSegment, which in turn rests on IsOrdered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Spitfire.Contract;
using Microsoft.SqlServer.Types;
using PointMap;
using PointMap.Geometry;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Core.Extensions;

namespace Spitfire.Contract
{
    public static class MultipleDistanceDijkstraHelper
    {
        /// <summary>
        /// Used only by NearestCrossPointAndDistanceToLineSegment to decide whether a segment is
        /// vertical or horizontal; the other geometry methods carry their own literal tolerances of
        /// 0.00001 and 0.001.
        /// </summary>
        private const double Epsilon = 0.000001; //1e-6 (6 decimal places) close enough to be the same number (0.111m)
        /// <summary>
        /// Holds one float per graph-building stage; FindProgressSlices returns two of these, one
        /// with each stage's share of the bar and one with the value at which each stage starts.
        /// </summary>
        public class ProgressSliceValue
        {
            public float AddFeatures { get; set; }
            public float AddRestriction { get; set; }
            public float AddGradeSeparation { get; set; }
            public float AddOrigins { get; set; }
            public float AddDestination { get; set; }
        }
        /// <summary>
        /// Projects the point onto the infinite line through the segment and returns that foot with
        /// its distance when the foot lies strictly inside the segment, otherwise whichever end is
        /// nearer. Example: segment (0,0)-(4,4) and point (0,4) give m1 = 1, c1 = 0, perpendicular
        /// slope -1, xC = (4 - 0 - 0) / (1 + 1) = 2, so the foot is (2,2), which lies between the
        /// ends on both axes.
        /// </summary>
        public static KeyValuePair<PrivoraPoint, double> NearestCrossPointAndDistanceToLineSegment(
                PrivoraPoint lineSegmentStart, PrivoraPoint lineSegmentEnd, PrivoraPoint point)
        {
            var p0 = lineSegmentStart;
            var p1 = lineSegmentEnd;
            var pC = point;

            // line's intercept from its slope m1
            //      y = m1 x + c1
            // line that is perpendicular to the line and passes through point
            //      m2 = -1 / m1
            // find where they cross
            // yc = m1 (xc) + c1
            //
            // if m1 is very small the line is close to horizental  
            // if m1 is very big the line is close to verticals

            // find the nearest cross point in the line
            PrivoraPoint cross;
            // Near-vertical segments (x span within Epsilon) skip the slope formula, which would
            // divide by almost zero; the foot then keeps the segment's x and the point's y.
            if (Math.Abs(p1.XCoord - p0.XCoord) > Epsilon)
            {

                var m1 = (p1.YCoord - p0.YCoord) / (p1.XCoord - p0.XCoord); // slope of the edge
                // The intercept is taken from the end point; any point of the line gives the same
                // c1.
                var c1 = p1.YCoord - m1 * p1.XCoord;
                // A near-zero slope would make -1/m1 blow up, so flat segments take the point's x
                // and the segment's y instead. Example: segment (0,0)-(10,0) and point (5,3) give
                // the foot (5,0).
                if (Math.Abs(m1) > Epsilon)
                {
                    var m1Reverse = -1.0 / m1; // perpendicular line slope (negative 1 over the slope of the line)

                    // Solves m1 x + c1 = m2 x + (yC - m2 xC) for x, the place where the
                    // perpendicular through the point meets the line.
                    var xC = (pC.YCoord - m1Reverse * pC.XCoord - c1) / (m1 - m1Reverse);
                    cross = new PrivoraPoint(xC, m1 * xC + c1);

                }
                else //horizental  
                    cross = new PrivoraPoint(point.XCoord, p0.YCoord);
            }
            else //Vertical 
                cross = new PrivoraPoint(p0.XCoord, point.YCoord);

            // check the cross point belong to the line or not 
            // if it does that means the parrallel line has hit the edge which is the shortest distance
            // other wise the cross point should be ether kP0 or kP1 (start or end node)..the check is performed by checking if the sign of the cuc and two others two coords are equal or not and check each axes
            if (Math.Sign(p1.XCoord - cross.XCoord) * Math.Sign(cross.XCoord - p0.XCoord) > 0 ||
                   Math.Sign(p1.YCoord - cross.YCoord) * Math.Sign(cross.YCoord - p0.YCoord) > 0) // means the parrallel line has hit the edge which is the shortest distance
            {
                // Inside means strictly between the ends on at least one axis; a zero sign
                // product, where the foot sits on an end, does not count and is settled by the
                // end-point comparison below.
                double newDistance = cross.Distance(pC);
                return new KeyValuePair<PrivoraPoint, double>(cross, newDistance);
            }
            // Reached when the foot is outside the segment or on an end. For segment (0,0)-(10,0)
            // and point (12,3) the foot (12,0) gives a sign product of -1 on x and 0 on y, so the
            // end (10,0) is returned.
            var Dis0 = p0.Distance(pC);
            var Dis1 = p1.Distance(pC);
            // Equal distances go to the start point.
            return !(Dis1 < Dis0)
                ? new KeyValuePair<PrivoraPoint, double>(lineSegmentStart, Dis0)
                : new KeyValuePair<PrivoraPoint, double>(lineSegmentEnd, Dis1); // Dis1 < Dis0 
        }
        /// <summary>
        /// Returns b in y = mx + b for the line through the two points; for a vertical segment (x
        /// ends within 0.00001) it returns the shared x instead, so LineSegmentsAreCrossing
        /// compares two vertical segments by their x positions. Example: (0,1)-(2,5) has slope 2
        /// and intercept 1 - 2 * 0 = 1.
        /// </summary>
        public static double YInterceptOfLineSegment(PrivoraPoint lineSegmentStart, PrivoraPoint lineSegmentEnd)
        {
            //y = mx + b
            if (Math.Abs(lineSegmentStart.XCoord - lineSegmentEnd.XCoord) < 0.00001)
                return lineSegmentStart.XCoord; // Vertical line

            var slope = (lineSegmentEnd.YCoord - lineSegmentStart.YCoord) /
                        (lineSegmentEnd.XCoord - lineSegmentStart.XCoord);

            //y - mx = b
            return lineSegmentStart.YCoord - slope * lineSegmentStart.XCoord;
        }
        /// <summary>
        /// Tests whether the cross product of the two direction vectors is below 0.00001 in
        /// absolute value; that product grows with segment length, so the tolerance is in squared
        /// coordinate units. A zero-length segment makes the product zero, so it counts as parallel
        /// to anything.
        /// </summary>
        public static bool LineSegmentsAreParallel(PrivoraPoint lineSegment1Start, PrivoraPoint lineSegment1End, PrivoraPoint lineSegment2Start, PrivoraPoint lineSegment2End)
        {
            //https://en.wikipedia.org/wiki/Line%E2%80%93line_intersection#Given_two_points_on_each_line
            return Math.Abs((lineSegment1Start.XCoord - lineSegment1End.XCoord) * (lineSegment2Start.YCoord - lineSegment2End.YCoord) -
                            (lineSegment1Start.YCoord - lineSegment1End.YCoord) * (lineSegment2Start.XCoord - lineSegment2End.XCoord)) < 0.00001;
        }

        /// <summary>
        /// Returns true only when b lies strictly between a and c in either direction, treating
        /// values within 0.001 of b as equal to it, so a value on or next to an end is not between.
        /// Example: (0, 5, 10) and (10, 5, 0) are true, (0, 0.0005, 1) is false.
        /// </summary>
        public static bool IsOrdered(double a, double b, double c)
        {
            if (Math.Abs(a - b) < 0.001) return false; //a and b are the same number
            if (Math.Abs(c - b) < 0.001) return false; //b and c are the same number
            return (a < b && b < c) || (a > b && b > c);
        }

        /// <summary>
        /// Checks only one coordinate against the segment's ends, y for a vertical segment and x
        /// otherwise, so it relies on the point already lying on the segment's line, as the callers
        /// in LineSegmentsAreCrossing arrange.
        /// </summary>
        public static bool IsLinePointInLineSegment(PrivoraPoint lineSegmentStart, PrivoraPoint lineSegmentEnd, PrivoraPoint point)
        {
            if (Math.Abs(lineSegmentStart.XCoord - lineSegmentEnd.XCoord) < 0.00001) // vertical
                return IsOrdered(lineSegmentStart.YCoord, point.YCoord, lineSegmentEnd.YCoord) || IsOrdered(lineSegmentStart.YCoord, point.YCoord, lineSegmentEnd.YCoord); // vertical
            else
                return IsOrdered(lineSegmentStart.XCoord, point.XCoord, lineSegmentEnd.XCoord) || IsOrdered(lineSegmentStart.XCoord, point.XCoord, lineSegmentEnd.XCoord);
        }

        /// <summary>
        /// https://www.geeksforgeeks.org/check-if-two-given-line-segments-intersect/
        /// </summary>
        /// <param name="lineSegment1Start"></param>
        /// <param name="lineSegment1End"></param>
        /// <param name="lineSegment2Start"></param>
        /// <param name="lineSegment2End"></param>
        /// <returns></returns>
        public static bool LineSegmentsAreCrossing(PrivoraPoint lineSegment1Start, PrivoraPoint lineSegment1End, PrivoraPoint lineSegment2Start, PrivoraPoint lineSegment2End)
        {
            // Parallel segments count as crossing only when they share a line, tested by equal
            // y-intercepts (equal x for vertical ones), and an end of the second segment lies
            // strictly inside the first.
            if (LineSegmentsAreParallel(lineSegment1Start, lineSegment1End, lineSegment2Start, lineSegment2End)) // parallel line there might be intersection or they could be overlapping
                return Math.Abs(YInterceptOfLineSegment(lineSegment1Start, lineSegment1End) - YInterceptOfLineSegment(lineSegment2Start, lineSegment2End)) < 0.00001 &&
                       (IsLinePointInLineSegment(lineSegment1Start, lineSegment1End, lineSegment2Start) || IsLinePointInLineSegment(lineSegment1Start, lineSegment1End, lineSegment2End));
            //https://en.wikipedia.org/wiki/Line%E2%80%93line_intersection#Given_two_points_on_each_line

            var pc = new PrivoraPoint();
            // Intersects the two infinite lines with the determinant formula, then accepts the
            // point only if it lies strictly inside both segments. denom equals the cross product
            // from the parallel test, so it is at least 0.00001 in size here. Example: (0,0)-(2,2)
            // against (0,2)-(2,0) gives xNom = 0, xDenom = -4, denom = -8 and the point (1,1),
            // inside both, so the result is true.
            double x1 = lineSegment1Start.XCoord, y1 = lineSegment1Start.YCoord, x2 = lineSegment1End.XCoord, y2 = lineSegment1End.YCoord;
            double x3 = lineSegment2Start.XCoord, y3 = lineSegment2Start.YCoord, x4 = lineSegment2End.XCoord, y4 = lineSegment2End.YCoord;
            var xNom = x1 * y2 - y1 * x2;
            var xDenom = x3 * y4 - y3 * x4;
            var denom = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
            pc.XCoord = (xNom * (x3 - x4) - (x1 - x2) * xDenom) / denom;
            pc.YCoord = (xNom * (y3 - y4) - (y1 - y2) * xDenom) / denom;
            return IsLinePointInLineSegment(lineSegment1Start, lineSegment1End, pc) && IsLinePointInLineSegment(lineSegment2Start, lineSegment2End, pc);
        }

        /// <summary>
        /// Rebuilds the route for one origin from the search results; nodesCPD holds, per node id,
        /// candidate entries each with a cost, a parent node and the index of the parent's entry to
        /// follow. It returns an empty list when the origin id is unknown or its position is not a
        /// graph node, and a single Not Accessible item when the node has no entries or the caller
        /// passes isAccessible false.
        /// </summary>
        public static IList<MDRouteItem> OriginDestinationResult(DijkstraGraph graph, Dictionary<int, List<CostParentDestination>> nodesCPD, int originId, bool isAccessible)
        {
            var oSelect = graph.Origins.FirstOrDefault(o => o.Id == originId);
            if (oSelect == null)
                return new List<MDRouteItem>();
            var route = new List<MDRouteItem>();
            int nodeIdCostFrom;

            // The origin is matched to a node through its coordinates truncated by Truncate(100),
            // so the PositionToNodeId keys must be built the same way for the lookup to hit.
            var truncatedKey = new KeyValuePair<double, double>(oSelect.XCoord, oSelect.YCoord).Truncate(100);
            if (graph.PositionToNodeId.ContainsKey(truncatedKey))
            {
                nodeIdCostFrom = graph.PositionToNodeId[truncatedKey];
            }
            else //Not on network
            {
                return route;
            }

            // nodeIds runs parallel to route, one node id per item, and supplies the edge lookups
            // below.
            var nodeIds = new List<int>() { nodeIdCostFrom };
            route.Add(new MDRouteItem() { Point = oSelect, Description = "Origin" });

            if (nodesCPD[nodeIdCostFrom].Count == 0)
                isAccessible = false;
            if (!isAccessible)
            {
                // The origin item is replaced rather than kept, so the caller gets one row with no
                // point.
                route[route.Count - 1] = new MDRouteItem() { Description = "Not Accessible" };
                return route;
            }

            // Starts from the cheapest entry of the origin's node; BestCPDId gives -1 here only
            // when every entry costs double.MaxValue, in which case no step is taken.
            var bestCpdId = BestCPDId(nodesCPD[nodeIdCostFrom]);
            while (bestCpdId != -1)
            {
                // Both the parent node and the parent's entry index are read from the current
                // node's entry before nodeIdCostFrom moves on; reading them after the move would
                // index the wrong node's list.
                var tempId = nodesCPD[nodeIdCostFrom][bestCpdId].ParentId;
                bestCpdId = nodesCPD[nodeIdCostFrom][bestCpdId].CPDIdOfParent;
                nodeIdCostFrom = tempId;
                // A parent id of -1 ends the chain at the node that is then looked up in
                // NodeIdToDestination.
                if (nodeIdCostFrom == -1)
                    break;
                nodeIds.Add(nodeIdCostFrom);
                route.Add(new MDRouteItem
                {
                    Point = new PrivoraPoint(graph.NodeIdToCoordination[nodeIdCostFrom].Key, graph.NodeIdToCoordination[nodeIdCostFrom].Value),
                    Description = "Intermediate"
                });
            }
            // After a -1 break the last real node id is restored from nodeIds, since it is the key
            // into NodeIdToDestination.
            if (nodeIdCostFrom == -1)
                nodeIdCostFrom = nodeIds[nodeIds.Count() - 1];

            // The last collected item, the final intermediate or the origin itself when the chain
            // has no steps, is overwritten with the destination point, so the route keeps one row
            // per node visited.
            route[route.Count - 1] = new MDRouteItem { Point = graph.NodeIdToDestination[nodeIdCostFrom], Description = "Destination" };
            nodeIds.Add(nodeIdCostFrom);
            for (int i = 0; i < route.Count; i++)
            {
                var item = route[i];
                item.Row = i + 1;
                if (i != route.Count - 1)
                {
                    // Each leg's figures come from the edge stored on the next node whose key is
                    // the current node, so edges are looked up from their far end.
                    var temp = graph.Nodes[nodeIds[i + 1]].Edges.Find(e => e.Key == nodeIds[i]);
                    var firstCost = temp.Value.Cost;
                    var secondCost = temp.Value.SecondCost;
                    item.Cost = firstCost;
                    item.SpeedSide = temp.Value.SpeedSide;
                    item.RoadLinkId = temp.Value.RoadLinkId;
                    // Cost and SecondCost swap roles by calculation type: on fastest path the
                    // speed is SecondCost / Cost, otherwise Cost / SecondCost. For example a leg
                    // with Cost 20 and SecondCost 100 on fastest path gives 5 before the unit
                    // factor is applied.
                    item.Speed = graph.CalculationParams.CalculationType == CalculationType.FastestPath ?
                        secondCost / firstCost :
                        firstCost / secondCost;
                    item.Speed *= graph.CalculationParams.MsSpeedConverter[graph.CalculationParams.SpeedUnit];
                    // The first leg and the leg into the destination row are scaled by
                    // WalkVarianceWhenNotOnNetwork; the destination row itself gets no cost or
                    // speed.
                    item.Speed = i == 0 || i == route.Count - 2 ? item.Speed * graph.CalculationParams.WalkVarianceWhenNotOnNetwork : item.Speed;
                }
            }

            // On a reversed graph each cost moves one row later and rows are renumbered from the
            // end, so after the Reverse below the rows run 1, 2, 3 and each row carries the cost
            // of the leg to the next row, with 0 on the last. Without reversal the Reverse leaves
            // rows numbered from route.Count down to 1.
            if (graph.IsReverse)
            {
                for (int i = route.Count - 1; i > 0; i--)
                {
                    route[i].Cost = route[i - 1].Cost;
                    route[i].Row = route.Count - i;
                }
                route[0].Cost = 0;
                route[0].Row = route.Count;
            }

            // The row labelled Destination comes first and the Origin row last.
            route.Reverse();
            return route;
        }
        /// <summary>
        /// Writes one CSV row per graph node with its position, edge count and the cheapest entry's
        /// cost, destination and parent; a node with no entries gets double.MaxValue and -1
        /// markers. The Met column is always 0, any existing file is deleted first, and the whole
        /// text is written at once.
        /// </summary>
        public static void NodeSetToFileWriter(string fileName, DijkstraGraph graph, Dictionary<int, List<CostParentDestination>> nodesCPD)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            if (File.Exists(fileName))
                File.Delete(fileName);
            var outputStr = new StringBuilder();
            outputStr.AppendLine("id, X, Y, CostToNearest, NumberOfEdges, DestId, Met, ParentId");
            foreach (var node in graph.Nodes)
            {
                var nodeId = node.Key;
                var position = graph.NodeIdToCoordination[nodeId];
                var indexOfBest = BestCPDId(nodesCPD[nodeId]);
                // When every entry costs double.MaxValue, BestCPDId gives -1 and entry 0 is
                // written instead; an empty list takes the branch below, so the fallback index is
                // never used on it.
                indexOfBest = indexOfBest == -1 ? 0 : indexOfBest;
                if (nodesCPD[nodeId].Count == 0)
                {
                    outputStr.AppendLine($"{nodeId,3},{position.Key,8},{position.Value,8},{double.MaxValue,8},{node.Value.Edges.Count,8},{-1,8},{0,3},{-1,5}");
                }
                else
                {
                    outputStr.AppendLine($"{nodeId,3},{position.Key,8},{position.Value,8},{nodesCPD[nodeId][indexOfBest].CostToNearestDestination,8},{node.Value.Edges.Count,8},{nodesCPD[nodeId][indexOfBest].DestinationId,8},{0,3},{nodesCPD[nodeId][indexOfBest].ParentId,5}");
                }
            }
            File.AppendAllText(fileName, outputStr.ToString());
        }

        /// <summary>
        /// Writes one CSV row per route item and does nothing for a null or empty route. Cumulative
        /// Cost is the sum of the earlier rows' costs, written before the current row's own cost is
        /// added, and length is the distance to the next row's point, 0 on the last row.
        /// </summary>
        public static void RouteToFileWriter(string fileName, IList<MDRouteItem> route)
        {
            if (route == null || !route.Any())
                return;
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            if (File.Exists(fileName))
                File.Delete(fileName);
            StringBuilder outputStr = new StringBuilder();
            double cumulativeCost = 0;
            outputStr.AppendLine("Row, Description, X, Y, Cumulative Cost, InterStop cost, length, speed(m/s)");
            for (int i = 0; i < route.Count; i++)
            {
                var item = route[i];
                var point = item.Point;
                string description = item.Description;
                // Casting to int? drops the fraction toward zero, and a missing point, as on a Not
                // Accessible row, leaves both columns empty.
                int? xcoord = (int?)point?.XCoord;
                int? ycoord = (int?)point?.YCoord;
                double speed = item.Speed;
                double cost = item.Cost;
                double distance = 0;
                if (i != route.Count() - 1)
                    distance = point.Distance(route[i + 1].Point);
                outputStr.AppendLine($"{item.Row,3},{description,15},{xcoord,8},{ycoord,8}" +
                    $",{Math.Round(cumulativeCost, 2),8},{Math.Round(cost, 2),8}" +
                    $",{Math.Round(distance, 2),8},{Math.Round(speed, 2),8}");
                cumulativeCost += cost;
            }
            File.AppendAllText(fileName, outputStr.ToString());
        }
        /// <summary>
        /// Returns the index of the entry with the lowest CostToNearestDestination, the first one
        /// on ties because the test is strict; an empty list, or one whose costs are all
        /// double.MaxValue, gives -1. Example: costs 7, 3, 3 give index 1.
        /// </summary>
        public static int BestCPDId(List<CostParentDestination> cpds)
        {
            double min = double.MaxValue;
            int minId = -1;
            for (int i = 0; i < cpds.Count; i++)
                if (cpds[i].CostToNearestDestination < min)
                {
                    min = cpds[i].CostToNearestDestination;
                    minId = i;
                }
            return minId;
        }

        /// <summary>
        /// Compares both coordinates within diff inclusive; diff 0 demands exact equality.
        /// </summary>
        public static bool IsEqual(KeyValuePair<double, double> cord1, KeyValuePair<double, double> cord2, int diff)
        {
            return Math.Abs(cord1.Key - cord2.Key) <= diff && Math.Abs(cord1.Value - cord2.Value) <= diff;
        }
        /// <summary>
        /// Swaps each node's Edges with TempEdge and Restrictions with TempRestrictions, then flips
        /// IsReverse, so a second call swaps the edge lists back.
        /// </summary>
        public static void ExchangeTempAndPrimaryInGraph(DijkstraGraph graph, CancellationToken cancellationToken = default(CancellationToken))
        {
            graph.Nodes.ForeachWithCancellation(node =>
            {
                var edges = node.Value.Edges;
                node.Value.Edges = node.Value.TempEdge;
                node.Value.TempEdge = edges;
                // When the counts differ, every restriction is appended to TempRestrictions with
                // its key and value swapped; once the counts match, later calls skip this step.
                if (node.Value.TempRestrictions.Count != node.Value.Restrictions.Count)
                    node.Value.Restrictions.ForeachWithCancellation(pair => { node.Value.TempRestrictions.Add(new KeyValuePair<int, int>(pair.Value, pair.Key)); }, cancellationToken);
                var reverstrictions = node.Value.Restrictions;
                node.Value.Restrictions = node.Value.TempRestrictions;
                node.Value.TempRestrictions = reverstrictions;
            }, cancellationToken);
            graph.IsReverse = !graph.IsReverse;
        }

        /// <summary>
        /// Groups origins under destinations: for each origin it takes up to numberOfDestinations
        /// destinations strictly closer than maxODCrowFliesDistance, nearest first, and adds the
        /// origin to each one's list. With a non-empty odMatching, keyed by destination id and
        /// holding allowed origin ids, only listed destinations appear and only allowed pairs are
        /// added; the nearest-N cut comes before that test, so a disallowed near destination still
        /// uses up a place.
        /// </summary>
        public static KeyValuePair<PrivoraPoint, List<PrivoraPoint>>[] LimiteNumberOfDestinationPerEachOrigin(IList<PrivoraPoint> origins, IList<PrivoraPoint> destinations, double maxODCrowFliesDistance, int numberOfDestinations, Dictionary<int, HashSet<int>> odMatching, CancellationToken cancellationToken = default(CancellationToken))
        {
            object addLock = new object();
            var limiteNumberOfDestinationPerEachOrigin = odMatching.Any() ? destinations.Where(r=>odMatching.ContainsKey(r.Id)).ToDictionary(r => r, r => new List<PrivoraPoint>()) : destinations.ToDictionary(r => r, r => new List<PrivoraPoint>());

            // Origins run in parallel, so every add goes through addLock and the order of origins
            // within a list varies between runs. On cancellation the loop is stopped and, if it
            // did not complete, the token's exception is thrown.
            if (!Parallel.ForEach(origins, (origin, loopState) =>
            {
                if (cancellationToken.IsCancellationRequested) loopState.Stop();
                foreach (var d in destinations.Where(d => d.Distance(origin) < maxODCrowFliesDistance).OrderBy(d => d.Distance(origin)).Take(numberOfDestinations))
                {
                    if (cancellationToken.IsCancellationRequested) loopState.Stop();

                    if (!odMatching.Any())
                        lock (addLock)
                        {
                            limiteNumberOfDestinationPerEachOrigin[d].Add(origin);
                        }
                    else if (odMatching.ContainsKey(d.Id) && odMatching[d.Id].Contains(origin.Id))
                        lock (addLock)
                        {
                            limiteNumberOfDestinationPerEachOrigin[d].Add(origin);
                        }
                }
            }).IsCompleted)
                cancellationToken.ThrowIfCancellationRequested();
            // The dictionary is copied into an array of pairs for the caller.
            return limiteNumberOfDestinationPerEachOrigin.ToDictionary(d => d.Key, d => d.Value).ToArray();
        }
        /// <summary>
        /// Creates a NotAccessible result, with ignoreValue as distance and time, for every
        /// origin-destination pair at or beyond maxODCrowFliesDistance, the complement of the
        /// strict &lt; used by LimiteNumberOfDestinationPerEachOrigin. With a non-empty odMatching,
        /// keyed here by origin id and holding destination ids, only listed pairs are considered.
        /// Results go into a ConcurrentBag because origins are processed in parallel, so the
        /// returned order varies.
        /// </summary>
        public static List<T> GetInaccessibleResults<T>(
            IEnumerable<PrivoraPoint> origins,
            IEnumerable<PrivoraPoint> destinations,
            Dictionary<int, HashSet<int>> odMatching,
            double maxODCrowFliesDistance,
            float ignoreValue,
            CancellationToken cancellationToken = default(CancellationToken)) where T : Result, new()
        {
            var concurrentBag = new ConcurrentBag<T>();
            var isODMatch = odMatching.Any();
            if (!Parallel.ForEach(origins, (origin, loopState) =>
            {
                if (cancellationToken.IsCancellationRequested) loopState.Stop();
                foreach (var d in destinations.Where(d =>
                    isODMatch ? odMatching.ContainsKey(origin.Id) && odMatching[origin.Id].Contains(d.Id) && d.Distance(origin) >= maxODCrowFliesDistance : d.Distance(origin) >= maxODCrowFliesDistance))
                {
                    if (cancellationToken.IsCancellationRequested) loopState.Stop();
                    concurrentBag.Add(new T()
                    {
                        DestinationId = d.Id,
                        OriginId = origin.Id,
                        TotalJourneyDistance = ignoreValue, //Distance is not accessible
                        TotalJourneyTime = ignoreValue,
                        JourneyBreakDown = JourneyBreakDown.NotAccessible,
                        MatchId = origin.MatchId
                    });
                }
            }).IsCompleted)
                cancellationToken.ThrowIfCancellationRequested();
            return concurrentBag.ToList();
        }
        /// <summary>
        /// Converts an hhmm-style integer to minutes: 1345 gives 13 * 60 + 45 = 825.
        /// </summary>
        public static int TimeToMin(int time)
        {
            return time / 100 * 60 + time % 100;
        }
        /// <summary>
        /// Inverse of TimeToMin: 825 gives 45 + 13 * 100 = 1345; 1500 minutes give 2500, as hours
        /// are not wrapped.
        /// </summary>
        public static int MinuteToTime(int m)
        {
            return m % 60 + m / 60 * 100;
        }
        /// <summary>
        /// Writes one CSV row per public-transport route item after deleting any existing file,
        /// numbering rows from 1 by position in the list.
        /// </summary>
        public static void PTRouteItemsToFile(PTDijkstraGraph graph, string fileName, List<PTRouteItem> route)
        {
            if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            if (File.Exists(fileName))
                File.Delete(fileName);
            var outputStr = new StringBuilder();
            outputStr.AppendLine("Row, Description, X, Y, Cumulative Cost, InterStop cost, tripHeaderId, arrival, departure, JourneyType, StopId, StopName");
            for (int i = 0; i < route.Count; i++)
            {
                var item = route[i];
                outputStr.AppendLine($"{i + 1,3},{item.Description,10},{item.Point.XCoord,8},{item.Point.YCoord,8},{Math.Round(item.Cumulativetime, 2),8},{item.InterStopTime,4},{item.TripHeaderId,8},{item.StopArrivalTime,5},{item.StopDepartureTime,5},{item.JourneyType.ToString(),5},{item.StopId,15},{item.StopName,13}");
            }
            File.AppendAllText(fileName, outputStr.ToString());
        }
        /// <summary>
        /// Chooses which bus entry at a node to follow, returning (bus index, item index), or (-1,
        /// -1) when the node has no bus lists or no item passes the filters. For an origin node it
        /// instead scans Bus[0] for the cheapest item and returns (0, that item's
        /// AvailableInterchanges), so the second value means something different in that case.
        /// </summary>
        public static Tuple<int, int> BestBus(PTDijkstraGraph graph, PTNetwork network, int nodeId, double preAssumedCost, ICollection<int> originNodeIds, bool isFirstBus = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (originNodeIds.Contains(nodeId))
            {
                int availablePTInterchanges = 0;
                double leastCost = double.MaxValue;
                graph.Node[nodeId].Bus[0].ForeachWithCancellation(item =>
                 {
                     if (leastCost > item.CostToNearestDestination)
                     {
                         leastCost = item.CostToNearestDestination;
                         availablePTInterchanges = item.AvailableInterchanges;
                     }
                 }, cancellationToken);

                return new Tuple<int, int>(0, availablePTInterchanges);
            }
            // Whole minutes, truncated: 3690 seconds gives 61.
            int departureTimeInMin = graph.CalculationParams.DepartureTimeInSecond / 60;
            List<PTPathFindingEntry[]> busEdges = graph.Node[nodeId].Bus;
            if (!busEdges.Any())
                return new Tuple<int, int>(-1, -1);
            var bestCost = double.MaxValue;
            var bestBusEdge = -1;
            var bestBusItem = -1;

            for (int busIndex = 0; busIndex < busEdges.Count; busIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Each bus array is indexed up to BusItemsPerBus, so it must hold at least that
                // many items.
                for (int busItemsIndex = 0; busItemsIndex < graph.CalculationParams.BusItemsPerBus; busItemsIndex++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var item = busEdges[busIndex][busItemsIndex];
                    if (isFirstBus && item.SelectedByWalk)
                        continue;
                    // Items costing more than the best so far are skipped; equal ones still pass,
                    // so outside first-bus mode a later equal item replaces the earlier one.
                    if (item.CostToNearestDestination > bestCost)
                        continue;
                    // A non-destination item without a set walk presence is dropped when it is a
                    // walk bus or has no trip (TripTimeIndex -1).
                    if (!item.IsDestStop && !item.WalkBusPresenceSet && (item.IsWalkBus || item.TripTimeIndex == -1))
                        continue;
                    if (item.TripTimeIndex != -1 || !item.IsDestStop)
                    {

                        // Presence is the item's walk presence, less StopHoppingPenalty on the
                        // first bus, or else the departure time of the trip on item 0 of this bus
                        // list. Example: departure minute 480, preAssumedCost 10 and presence 485
                        // give 475 < 480, so a non-walk, non-destination item is skipped.
                        var presence = item.WalkBusPresenceSet
                            ? item.WalkBusPresence - (isFirstBus ? graph.CalculationParams.StopHoppingPenalty : 0)
                            : TripTime(graph, network, nodeId, busIndex).DepartureTime;
                        if ((!item.IsWalkBus || item.WalkBusPresenceSet) && presence - preAssumedCost < departureTimeInMin && !item.IsDestStop)
                            continue;
                    }

                    // In first-bus mode a set walk presence adds StopHoppingPenalty to the
                    // compared cost and only a strictly lower cost wins; bestCost then includes
                    // that penalty, while the skip test above compares raw item costs against it.
                    if (isFirstBus) //RAPTOR
                    {
                        double cost = item.CostToNearestDestination;
                        cost += item.WalkBusPresenceSet ? graph.CalculationParams.StopHoppingPenalty : 0;

                        if (cost < bestCost)
                        {
                            bestCost = cost;
                            bestBusEdge = busIndex;
                            bestBusItem = busItemsIndex;
                        }
                    }
                    else
                    {
                        bestCost = item.CostToNearestDestination;
                        bestBusEdge = busIndex;
                        bestBusItem = busItemsIndex;
                    }
                }
            }
            return new Tuple<int, int>(bestBusEdge, bestBusItem);
        }
        /// <summary>
        /// Returns the trip timing of item 0 of the given bus list; that item's TripTimeIndex must
        /// be a valid index into network.TripTimes.
        /// </summary>
        public static TripTime TripTime(PTDijkstraGraph graph, PTNetwork network, int nodeId, int entryNo)
        {
            return network.TripTimes[graph.Node[nodeId].Bus[entryNo][0].TripTimeIndex];
        }
        /// <summary>
        /// Estimates how many copies of a large object fit in memory: it keeps freeFactor of the
        /// Available MBytes counter free, subtracts the main object and one new instance, and
        /// divides the rest by the instance size, clamped to between 1 and maxConcurrentProccess.
        /// Example: 8000 available, freeFactor 0.3, sizes 1000 and 500 give 5600 - 1000 - 500 =
        /// 4100, 4100 / 500 = 8, capped to 4 when maxConcurrentProccess is 4.
        /// </summary>
        public static int NumberOfThreadForMemoryHungry(long mainObjectSize, long mainObjectNewInstanceSize, int maxConcurrentProccess, double freeFactor = 0.3)
        {
            long available = new PerformanceCounter("Memory", "Available MBytes").RawValue;
            available -= (long)(freeFactor*available);
            available -= mainObjectSize;
            available -= mainObjectNewInstanceSize;
            return Math.Max(1, Math.Min(maxConcurrentProccess, (int)(available / mainObjectNewInstanceSize)));
        }
        /// <summary>
        /// Progress bar splitted in five part
        /// Part-1 : AddFeatures
        /// Part-2 : AddRestriction
        /// Part-3 : AddGradeSepration
        /// Part-4 : AddOrigins
        /// Part-5 : AddDestination 
        /// </summary>
        /// <param name="startProgress">Progress will start from</param>
        /// <param name="maxProgress">Progress limit</param>
        /// <param name="isWalkBaseRouting">Is Walk Based Routing</param>
        /// <param name="featureCnt">Feature Count</param>
        /// <param name="originCnt">Origin Count</param>
        /// <param name="destinationCount">Destination Count</param>
        /// <returns>Both Before and after slice addictions</returns>
        public static KeyValuePair<ProgressSliceValue, ProgressSliceValue> FindProgressSlices(float startProgress, float maxProgress, bool isWalkBaseRouting, int featureCnt, int originCnt, int destinationCount)
        {
            //addition
            var sliceAddition = new ProgressSliceValue();
            // Raw weights are the feature count, 0.3 of it for restrictions (0 for walk-based
            // routing) and for grade separation, and 0.3 of it plus 10 per origin and 12 per
            // destination for the last two; they are then scaled to sum to maxProgress. Example:
            // 100 features, 5 origins, 5 destinations, not walk-based, maxProgress 100 give 100,
            // 30, 30, 80, 90, total 330, scaled to about 30.30, 9.09, 9.09, 24.24 and 27.27.
            sliceAddition.AddFeatures = featureCnt;
            sliceAddition.AddRestriction = isWalkBaseRouting ? 0 : sliceAddition.AddFeatures * 0.3f;
            sliceAddition.AddGradeSeparation = sliceAddition.AddFeatures * 0.3f;
            sliceAddition.AddOrigins = originCnt * 10 + sliceAddition.AddFeatures * 0.3f;
            sliceAddition.AddDestination = destinationCount * 12 + sliceAddition.AddFeatures * 0.3f;
            //normalize for maximum 100.
            var total = sliceAddition.AddFeatures + sliceAddition.AddRestriction + sliceAddition.AddGradeSeparation + sliceAddition.AddOrigins + sliceAddition.AddDestination;
            sliceAddition.AddFeatures = sliceAddition.AddFeatures * maxProgress / total;
            sliceAddition.AddRestriction = sliceAddition.AddRestriction * maxProgress / total;
            sliceAddition.AddGradeSeparation = sliceAddition.AddGradeSeparation * maxProgress / total;
            sliceAddition.AddOrigins = sliceAddition.AddOrigins * maxProgress / total;
            sliceAddition.AddDestination = sliceAddition.AddDestination * maxProgress / total;
            //progress
            ProgressSliceValue progress = new ProgressSliceValue();
            // Each stage starts where the previous one ends, beginning at startProgress; with the
            // example above and startProgress 0 the starts are 0, 30.30, 39.39, 48.48 and 72.73.
            progress.AddFeatures = startProgress;
            progress.AddRestriction = progress.AddFeatures + sliceAddition.AddFeatures;
            progress.AddGradeSeparation = progress.AddRestriction + sliceAddition.AddRestriction;
            progress.AddOrigins = progress.AddGradeSeparation + sliceAddition.AddGradeSeparation;
            progress.AddDestination = progress.AddOrigins + sliceAddition.AddOrigins;
            return new KeyValuePair<ProgressSliceValue, ProgressSliceValue>(sliceAddition, progress);
        }
        /// <summary>
        /// Progress bar splitted in four part
        /// Part-1 : AddRoadNetworkForOrigin
        /// Part-2 : AddPublicTransportStop
        /// Part-3 : AddOrigins
        /// Part-4 : AddDestination
        /// </summary>
        /// <param name="useRoadNetworkFromOriginToDestination">add road network between origin and destination</param>
        /// <param name="useRoadNetworkFromStopToStop">add road network between stops</param>
        /// <param name="stopCount">Stop Count</param>
        /// <param name="originCount">Origin Count</param>
        /// <param name="destinationCount">Destination Count</param>
        /// <returns>Both Before and after slice addictions</returns>
        public static KeyValuePair<Tuple<int, int, int, int>, Tuple<int, int, int, int>> FindProgressSlices(bool useRoadNetworkFromOriginToDestination, bool useRoadNetworkFromStopToStop, int stopCount, int originCount, int destinationCount)
        {
            // Road-network stages weigh 1 when used and 0.025 otherwise, and all four shares are
            // scaled to 50 with integer truncation, so they can sum to a little under 50. Example:
            // no origin-to-destination road network, stop road network on, 100 stops, 40 origins,
            // 60 destinations give totalCnt 201, shares 0, 24, 9, 14 and starts 0, 0, 24, 33.
            double weightOfRoadNetworkForOrigins = useRoadNetworkFromOriginToDestination ? 1 : 0.025;
            double weightOfRoadNetworkForStops = useRoadNetworkFromStopToStop ? 1 : 0.025;
            var totalCnt = (int)(stopCount * weightOfRoadNetworkForStops + originCount + destinationCount + originCount * weightOfRoadNetworkForOrigins);
            var sliceAddition = new Tuple<int, int, int, int>(
                    (int)(originCount * weightOfRoadNetworkForOrigins * 50 / totalCnt),
                    (int)(stopCount * weightOfRoadNetworkForStops * 50 / totalCnt),
                    (originCount * 50 / totalCnt),
                    (destinationCount * 50 / totalCnt)
                );
            Tuple<int, int, int, int> progress = new Tuple<int, int, int, int>(
                0,
                sliceAddition.Item1,
                sliceAddition.Item1 + sliceAddition.Item2,
                sliceAddition.Item1 + sliceAddition.Item2 + sliceAddition.Item3);
            return new KeyValuePair<Tuple<int, int, int, int>, Tuple<int, int, int, int>>(sliceAddition, progress);
        }

        /// <summary>
        /// Makes inner vertices unique across all features: every vertex except each feature's
        /// first and last is recorded by coordinates, and one whose coordinates were already seen
        /// is moved until they are new. End points are neither checked nor recorded, so they stay
        /// where they are. Random is created without a seed, so moved positions differ from run to
        /// run.
        /// </summary>
        public static void ChangeThePositionOfVertices(IList<PrivoraFeature> features, CancellationToken cancellationToken = default(CancellationToken))
        {
            int[][] allDirection =
            {
                new[] { 1, 0 }, new[] { 1, 1 }, new[] { 0, 1 }, new[] { -1, 1 }, new[] { -1, 0 }, new[] { -1, -1 }, new[] { 0, -1 }, new[] { 1, -1 }
            };
            Random rnd = new Random();
            HashSet<KeyValuePair<double, double>> allVertices = new HashSet<KeyValuePair<double, double>>();
            features.ForeachWithCancellation(feature =>
            {
                for (int i = 1; i < feature.Vertices.Count - 1; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var vertex = feature.Vertices[i];
                    var cord = vertex.ToKVP();
                    // A repeated inner vertex is nudged until it is unique, which moves the shared
                    // PrivoraPoint itself.
                    if (allVertices.Contains(cord))
                        cord = ModifyIntersectionPoint(vertex, allVertices, allDirection, rnd, cancellationToken);
                    allVertices.Add(cord);
                }
            }, cancellationToken);
        }
        /// <summary>
        /// Moves the vertex by a growing step in a random compass direction until its coordinates
        /// are not in allVertices; the moves add up, attempt i shifting it by i * 0.01 on each axis
        /// the direction touches. Example: direction (1,1) then (-1,0) moves it +0.01 on both axes
        /// and then a further -0.02 on x. The vertex object itself is changed.
        /// </summary>
        private static KeyValuePair<double, double> ModifyIntersectionPoint(PrivoraPoint vertex, HashSet<KeyValuePair<double, double>> allVertices, int[][] allDirection, Random rnd, CancellationToken cancellationToken = default(CancellationToken))
        {
            int i = 1;
            KeyValuePair<double, double> cordKVP;
            do
            {
                cancellationToken.ThrowIfCancellationRequested();
                var direction = allDirection[rnd.Next(0, allDirection.Length - 1)];
                vertex.XCoord += i * direction[0] * 0.01;
                vertex.YCoord += i * direction[1] * 0.01;
                cordKVP = vertex.ToKVP();
                i++;
            } while (allVertices.Contains(cordKVP));
            return cordKVP;
        }
    }
}
