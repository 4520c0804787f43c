/*
 * Builds a public transport graph and runs a backward cost search from each destination to score
 * journeys from many origins, then rebuilds routes from the parent links the search leaves.
 * MakeGraph must run first. It converts trip times to minutes in place and mirrors them for
 * arrive-by runs. It then creates stop nodes with trip rows, walk-bus rows, trip and walk edges,
 * and walk-time tables. MultiThreadCalc then handles each destination in parallel on a copy: seed
 * the heap, run PtDijkstra, fill walk-bus times, append origins, read results. The notifier,
 * service-usage counts and locks are static and shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlTypes;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Core.Extensions;
using PointMap.Delegates;
using PointMap.Geometry;
using PointMap.Memory;
using static System.Convert;

namespace Spitfire.Contract
{
    /// <summary>
    /// Each search state is a (node, bus row, slot) triple. A node holds one row per trip time
    /// calling at its stop plus walk-bus rows, and each row holds BusItemsPerBus entries indexed by
    /// the number of interchanges still allowed. Edges on a node are the ways to arrive at it, with
    /// PreviousNodeId naming where they start, so the search runs from destinations back toward
    /// origins.
    /// </summary>
    [Serializable]
    public class PTMultipleDestinationDijkstra : DestinationDijkstra<PTResult>
    {

        /// <summary>
        /// Counts, per trip header id, how many routes built for enhanced output use that service;
        /// a route adds at most one per header. MultiThreadCalc replaces it with an empty
        /// dictionary at its start, and writes go through NumberOfUsagesOfServicesLock because
        /// parallel workers update it.
        /// </summary>
        public static Dictionary<int, int> NumberOfUsagesOfServices = new Dictionary<int, int>();
        private static readonly object NumberOfUsagesOfServicesLock = new object();
        private static readonly object Lock = new object();
        /// <summary>
        /// Serializes the parallel workers in MultiThreadCalc while they bump the path-report
        /// counters, append to the shared result list and trigger CSV saving; a List is not
        /// thread-safe on its own.
        /// </summary>
        private static readonly object AddToResultLock = new object();
        /// <summary>
        /// Builds the graph in a fixed sequence reported as seven progress steps. It converts
        /// times, limits origins per destination, optionally mirrors the timetable, creates stop
        /// nodes and trip edges, and computes origin-to-destination and stop-to-stop walks. It then
        /// adds origin-to-stop and DRT links, destination-to-stop walks and finally stop-to-stop
        /// walk edges. It writes into cp.Network.TripTimes, so the caller's network objects are
        /// changed too. Later steps read dictionaries filled by earlier ones, such as NodeIdOfStop
        /// and OriginToStops, so the order cannot be shuffled.
        /// </summary>
        public static PTDijkstraGraph MakeGraph(PTCalculationParams cp, ProgressNotifier notifier,
            bool hasInternalProgressNotifier = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The notifier is static, so it is set before NotifierMethod and the helper calls
            // below read it; a concurrent MakeGraph or MultiThreadCalc replaces it for every
            // caller.
            Notifier = notifier;
            HasInternalProgressNotifier = hasInternalProgressNotifier;
            NotifierMethod(new ProgressNotifierParams(1, 1, $"Making graph: Initiating ...", 0, 1, 7));
            // Converts the four times of each trip time in place with TimeToMin; every later
            // comparison, the arrive-by mirroring and all search costs work on these converted
            // values.
            cp.Network.TripTimes.ForeachWithCancellation(tripTime =>
            {
                tripTime.ArrivalTime = MultipleDistanceDijkstraHelper.TimeToMin(tripTime.ArrivalTime);
                tripTime.DepartureTime = MultipleDistanceDijkstraHelper.TimeToMin(tripTime.DepartureTime);
                tripTime.NextStopArrivalTime = MultipleDistanceDijkstraHelper.TimeToMin(tripTime.NextStopArrivalTime);
                tripTime.NextStopDepartureTime = MultipleDistanceDijkstraHelper.TimeToMin(tripTime.NextStopDepartureTime);
            }, cancellationToken);
            // LimiteNumberOfDestinationPerEachOrigin is an array pairing each key point with the
            // list of points searched against it, and MultiThreadCalc runs one search per element.
            // Its fourth argument is the catchment variance times the per-origin maximum, e.g. 2 ×
            // 5 = 10.
            var graph = new PTDijkstraGraph
            {
                CalculationParams = cp,
                DestinationsRelevantOrignsStops = new Dictionary<int, HashSet<int>>(),
                LimiteNumberOfDestinationPerEachOrigin = MultipleDistanceDijkstraHelper.LimiteNumberOfDestinationPerEachOrigin(cp.Origins, cp.Destinations, cp.MaxODCrowFliesDistance, cp.DestinationCatchmentVariance * cp.MaxNumberOfDestinationPerOrigin, cp.ODMatching, cancellationToken)
            };
            // For arrive-by runs the timetable is mirrored inside the requested window so the same
            // search code runs on it; ReversePtResult mirrors the times back in each reported
            // route. This must follow the conversion above, since ReverseTripTimes divides the
            // second-based window bounds by 60 to compare with minutes.
            if (cp.CalculationDirection == CalculationDirection.Arvdep)
            {
                ReverseTripTimes(graph.CalculationParams.Network, graph.CalculationParams.DepartureTimeInSecond, graph.CalculationParams.ArrivalTimeInSecond, cancellationToken);
            }
            // Stop nodes and NodeIdOfStop must exist before any step that maps stop ids to node
            // ids. That includes AddStopToStops at the end and the seeding and origin insertion in
            // each parallel search.
            AddStopsToGraph(graph, cancellationToken: cancellationToken);

            // Value holds the start of each progress slice and Key its size, one tuple item per
            // walk-table step; they are passed pairwise to the helpers below.
            var progresses = MultipleDistanceDijkstraHelper.FindProgressSlices(
                (cp.AccessibilityType == AccessibilityType.PTRoad),
                (cp.AccessibilityType == AccessibilityType.PTRoad) && (cp.UseRoadNetworkForInternalInterchange),
                cp.Network.Stops.Count,
                cp.Origins.Count,
                cp.Destinations.Count);

            NotifierMethod(new ProgressNotifierParams(1, 2, $"Making Graph: {PointToPointWalktimeHelper.PointToPointType.OriginToDestination}",
                progresses.Value.Item1, 2, 7));
            graph.OriginToDestinations = PointToPointWalktimeHelper.OriginToDestinationWalkTime(cp, cp.SaveDijkstra, cp.Features, graph.LimiteNumberOfDestinationPerEachOrigin, progresses.Value.Item1, progresses.Key.Item1, 2, 7, Notifier, cancellationToken: cancellationToken);

            // Falls back to the notifier passed in if the shared static is null at this point, and
            // restores the flag, before the next helper is handed Notifier; the same reset is
            // repeated before each later step.
            Notifier = Notifier??notifier;
            HasInternalProgressNotifier = hasInternalProgressNotifier;
            graph.StopsToStops = PointToPointWalktimeHelper.StopToStopsWalkTime(cp, cp.Features, cp.Network.Stops, progresses.Value.Item2, progresses.Key.Item2, 3, 7, Notifier, cancellationToken);

            Notifier = Notifier??notifier;
            HasInternalProgressNotifier = hasInternalProgressNotifier;
            // Fills OriginToStops, OriginToDRTDropOffPoints and DestinationsRelevantOrignsStops;
            // the Veltetro/Tn branch below reads OriginToStops, so this step has to come first.
            OriginToStopsAndDRTs(graph, cp, cp.Network, cp.Features, cp.Origins, cp.Destinations, progresses.Value.Item3, progresses.Key.Item3, 4, 7, cancellationToken);

            Notifier = Notifier??notifier;
            HasInternalProgressNotifier = hasInternalProgressNotifier;
            NotifierMethod(new ProgressNotifierParams(1, 5, $"Making Graph: {PointToPointWalktimeHelper.PointToPointType.DestinationToStop}",
                progresses.Value.Item4, 6, 7));

            // For the Veltetro and Tn formats no destination-to-stop walk is computed. A
            // destination at the same coordinates as an origin reuses that origin's stop times. A
            // destination with no such origin gets no entry, so AddDestinationsToGraph finds no
            // stops for it and its search has nothing to seed.
            if (graph.CalculationParams.CsvResultFormat == CsvResultFormat.Veltetro || graph.CalculationParams.CsvResultFormat == CsvResultFormat.Tn)
            {
                // Keyed by each destination's coordinate pair so an origin can be matched to a
                // destination at the same point; the dictionary holds one destination id per
                // coordinate pair.
                var desDictionary = new Dictionary<KeyValuePair<double, double>, int>();
                cp.Destinations.Where(des => !desDictionary.ContainsKey(des.ToKVP())).ForeachWithCancellation(des =>
                {
                    desDictionary.Add(des.ToKVP(), des.Id);
                }, cancellationToken);
                graph.DestinationsToStops = new Dictionary<int, Dictionary<int, double>>();
                var orgs = cp.Origins.ToDictionary(o => o.Id, o => o);
                graph.OriginToStops.ForeachWithCancellation(originToStop =>
                {
                    if (orgs.ContainsKey(originToStop.Key))
                    {
                        var org = orgs[originToStop.Key];
                        // When several origins share a destination's point, the first one met in
                        // OriginToStops supplies the stop times and later ones are skipped.
                        if (desDictionary.ContainsKey(org.ToKVP()) && !graph.DestinationsToStops.ContainsKey(desDictionary[org.ToKVP()]))
                        {
                            graph.DestinationsToStops.Add(desDictionary[org.ToKVP()], originToStop.Value);
                        }
                    }
                }, cancellationToken);
            }
            else
            {
                // Otherwise walk times from each destination to the stops are computed; like the
                // other walk tables they are in seconds, which AddDestinationStops divides by 60.
                graph.DestinationsToStops = PointToPointWalktimeHelper.ODToStopsWalkTime(cp, cp.Features, cp.Destinations.ToArray(), cp.Network.Stops,
                    PointToPointWalktimeHelper.PointToPointType.DestinationToStop, progresses.Value.Item4, progresses.Key.Item4, 6, 7, Notifier, cancellationToken);
            }


            Notifier = Notifier??notifier;
            HasInternalProgressNotifier = hasInternalProgressNotifier;
            // Walk edges are appended after AddStopsToGraph has sorted the trip edges and stored
            // BusEdgeCount. They therefore sit at indices from BusEdgeCount upward, which
            // PtDijkstra's edge window never excludes.
            AddStopToStops(graph, cancellationToken);
            return graph;
        }
        #region Private Methods
        /// <summary>
        /// Follows the parent chain from currentNode toward the destination and reports whether it
        /// passes through potentialParentId with the same interchange slot. PtDijkstra uses this to
        /// refuse a link that would make a node its own ancestor and close a loop. Each step reads
        /// ParentId, EntryNo and ParentAvailableInterchanges from the entry reached. A -1 in either
        /// the current position or the candidate ends the walk with false.
        /// </summary>
        private static bool IsInParentList(PTDijkstraGraph graph, Tuple<int, int, int> currentNode, int potentialParentId, int potentialParentAvailableInterchanges, CancellationToken cancellationToken = default(CancellationToken))
        {
            var nodeId = currentNode.Item1;
            var busId = currentNode.Item2;
            var busAvailableInterchanges = currentNode.Item3;
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (nodeId == potentialParentId && busAvailableInterchanges == potentialParentAvailableInterchanges)
                    return true;
                if (busId == -1 || potentialParentId == -1 || busAvailableInterchanges == -1 || potentialParentAvailableInterchanges == -1)
                    return false;
                var parentEntry = graph.Node[nodeId].Bus[busId][busAvailableInterchanges];
                // The chain ends at an entry flagged as a destination stop; seeded stop entries
                // carry a destination id in ParentId rather than a node id (see
                // AddDestinationStops), so it is not followed further.
                if (parentEntry.IsDestStop) return false;
                nodeId = parentEntry.ParentId;
                busId = parentEntry.EntryNo;
                busAvailableInterchanges = parentEntry.ParentAvailableInterchanges;
            }
        }

        /// <summary>
        /// Gives a presence time to walk-bus entries the search linked into a path but left without
        /// one. Each round collects every such entry and finds the entries whose links point at it.
        /// It sets the presence to a linking entry's time plus the edge that entry used. Rounds
        /// repeat until a scan finds nothing left, so presences spread one link per round. It must
        /// run after PtDijkstra, since it reads the links the search wrote.
        /// </summary>
        private static void WalkBusTimeSet(PTDijkstraGraph graph, CancellationToken cancellationToken = default(CancellationToken))
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var keysToChange = new List<Tuple<int, int, int>>();
                for (int nodeId = 0; nodeId < graph.Node.Count; nodeId++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    for (int busId = 0; busId < graph.Node[nodeId].Bus.Count; busId++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        for (int busAvailableInterchanges = 0; busAvailableInterchanges < graph.CalculationParams.BusItemsPerBus; busAvailableInterchanges++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            var entry = graph.Node[nodeId].Bus[busId][busAvailableInterchanges];
                            // An entry qualifies only if the search linked it (ParentId not -1),
                            // it is a walk bus with its presence still unset, and it is not a
                            // destination stop.
                            if (entry.IsWalkBus && !entry.WalkBusPresenceSet && entry.ParentId != -1 && !entry.IsDestStop)
                            {
                                keysToChange.Add(new Tuple<int, int, int>(nodeId, busId, busAvailableInterchanges));
                            }
                        }
                    }
                }
                if (!keysToChange.Any()) break;
                foreach (var key in keysToChange.WithCancellation(cancellationToken))
                {
                    var (nodeId, busId, busAvailableInterchanges) = key;
                    var currentNode = graph.Node[nodeId];
                    var currentEntry = currentNode.Bus[busId][busAvailableInterchanges];
                    // Collects every entry, across all nodes, whose ParentId, EntryNo and
                    // ParentAvailableInterchanges point at this exact state; these are the entries
                    // that route through it.
                    var potentialParents = graph.Node
                        .SelectMany(n => n.Bus.SelectMany(c => c))
                        .Where(b => b.ParentId == nodeId && b.EntryNo == busId &&
                                    b.ParentAvailableInterchanges == busAvailableInterchanges).ToList();
                    // An entry with no children is unlinked and skipped, so the remaining keys in
                    // this round are still processed.
                    if (!potentialParents.Any())
                    {
                        currentEntry.ParentId = -1;
                        currentEntry.CostToNearestDestination = double.MaxValue;
                        continue;
                    }

                    // With one linking entry the presence is written onto the existing entry. With
                    // several, each gets its own cloned row so each can carry its own presence
                    // time. Once its linking entries have moved to clones, the original row is
                    // unlinked in a later round by the branch above.
                    bool isTryBus = potentialParents.Count > 1;
                    foreach (var parent in potentialParents)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // A linking entry that is itself an unset walk bus has no time to offer
                        // yet. It is skipped here; if no other entry sets a presence, the current
                        // entry stays unset and is collected again next round.
                        if (parent.IsWalkBus && !parent.WalkBusPresenceSet)
                            continue;
                        PTPathFindingEntry entry = currentEntry;
                        PTEdge parentEdge;
                        // With several children the entry is cloned into a new bus row per
                        // interchange slot. Each child's EntryNo points at the index the new row
                        // takes once it is added, so it refers to the new clone.
                        if (isTryBus)
                        {
                            var tmp = new PTPathFindingEntry[graph.CalculationParams.BusItemsPerBus];
                            for (int i = 0; i < graph.CalculationParams.BusItemsPerBus; i++)
                            {
                                cancellationToken.ThrowIfCancellationRequested();

                                entry = new PTPathFindingEntry
                                {
                                    CostToNearestDestination = currentEntry.CostToNearestDestination,
                                    DestinationId = currentEntry.DestinationId,
                                    EntryNo = currentEntry.EntryNo,
                                    EdgeId = currentEntry.EdgeId,
                                    Met = currentEntry.Met,
                                    ParentId = currentEntry.ParentId,
                                    SelectedByWalk = currentEntry.SelectedByWalk,
                                    TripTimeIndex = currentEntry.TripTimeIndex,
                                    IsWalkBus = currentEntry.IsWalkBus,
                                    WalkBusPresence = currentEntry.WalkBusPresence,
                                    WalkBusPresenceSet = currentEntry.WalkBusPresenceSet,
                                    AvailableInterchanges = i,
                                    ParentAvailableInterchanges = currentEntry.AvailableInterchanges
                                };
                                tmp[i] = entry;
                                parent.EntryNo = currentNode.Bus.Count;
                            }

                            currentNode.Bus.Add(tmp);
                        }

                        // A linking entry's EdgeId indexes its parent's Edges, and that parent is
                        // the current node, so this is the edge leading from the linking entry's
                        // stop into this one.
                        parentEdge =
                            graph.Node[parent.ParentId].Edges[parent.EdgeId];
                        var currentCost = parentEdge.IsWalk ? parentEdge.WalkCost : parentEdge.TripCost;
                        var parentArrivalTime = parent.IsWalkBus
                            ? parent.WalkBusPresence
                            : graph.CalculationParams.Network.TripTimes[parent.TripTimeIndex]
                                .DepartureTime;
                        entry.WalkBusPresenceSet = true;
                        // Presence here is the linking entry's time plus the edge cost; a trip
                        // departing at minute 480 followed by a 6-minute walk gives 486.
                        entry.WalkBusPresence = parentArrivalTime + currentCost;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the timetable for arrive-by runs. Trip times are grouped by trip header and
        /// ordered by arrival, and the next-stop links are turned around so each call points at the
        /// stop before it. Every time t becomes stop + start - t within the requested window, then
        /// arrival and departure are swapped so arrival still comes first. Example: window 480 to
        /// 600, arrival 500 and departure 502 become arrival 578 and departure 580.
        /// </summary>
        private static void ReverseTripTimes(PTNetwork network, int departureTimeInSecond, int arrivalTimeInSecond, CancellationToken cancellationToken = default(CancellationToken))
        {
            var tts = network.TripTimes;
            var tripTimeGroup = tts.Select(tt => tt.TripHeaderId).Distinct().ToList().Select(th => tts.Where(tt => tt.TripHeaderId == th).OrderBy(tt => tt.ArrivalTime).ToList()).ToList();
            foreach (var tripTimes in tripTimeGroup.ToList())
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The first call of each reversed trip gets next stop 0 and time 0. NodeIdOfStop
                // maps stop id 0 to node -1, so AddStopsToGraph adds no edge for it, and the zero
                // time is left out of the mirroring below.
                tripTimes[0].NextStopId = 0;
                tripTimes[0].NextStopArrivalTime = 0;
                for (int i = 1; i < tripTimes.Count; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    tripTimes[i].NextStopId = tripTimes[i - 1].StopId;
                    // The next-stop arrival is taken from the earlier call's departure before
                    // mirroring; after the mirror and swap it equals that call's new arrival, e.g.
                    // departure 502 becomes 578 on both.
                    tripTimes[i].NextStopArrivalTime = tripTimes[i - 1].DepartureTime;
                }
                // Window bounds arrive in seconds and are cut to whole minutes by integer
                // division, e.g. 28800 s gives 480.
                var intervalStart = (departureTimeInSecond / 60);
                var intervalStop = (arrivalTimeInSecond / 60);
                foreach (var tripTime in tripTimes)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    tripTime.ArrivalTime = intervalStop + intervalStart - tripTime.ArrivalTime;
                    tripTime.DepartureTime = intervalStop + intervalStart - tripTime.DepartureTime;
                    if (tripTime.NextStopArrivalTime != 0)
                        tripTime.NextStopArrivalTime = intervalStop + intervalStart - tripTime.NextStopArrivalTime;
                    var tmp = tripTime.ArrivalTime;
                    tripTime.ArrivalTime = tripTime.DepartureTime;
                    tripTime.DepartureTime = tmp;
                }
            }
        }

        /// <summary>
        /// Reverses the list in place and renumbers rows as count - row + 1, which assumes rows ran
        /// from 1 to count; with five items row 1 becomes 5. The same list object is returned.
        /// </summary>
        private static List<PTRouteItem> ReverseRoute(List<PTRouteItem> routeList)
        {
            routeList.Reverse();
            foreach (var rl in routeList)
            {
                rl.Row = routeList.Count - rl.Row + 1;
            }

            return routeList;
        }

        /// <summary>
        /// Turns a walk path from the route finder into a report. The points are reversed, and each
        /// cumulative time is the previous one plus the previous point's walk time, converted from
        /// seconds to minutes and rounded to two places. Every point is marked as a walk. Example:
        /// previous cumulative 0 and walk 90 s give 1.5.
        /// </summary>
        private static List<PTRouteItem> PathForDirectWalkToDestination(List<PTRouteItem> routeList, CancellationToken cancellationToken = default(CancellationToken))
        {
            routeList = ReverseRoute(routeList);
            for (int i = 1; i < routeList.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                routeList[i].Cumulativetime = routeList[i - 1].Cumulativetime +
                                              Math.Round(routeList[i - 1].WalkTime / 60d, 2);
            }

            routeList.ForeachWithCancellation(rl => rl.JourneyType = JourneyType.Walk, cancellationToken);
            return routeList;
        }

        /// <summary>
        /// Expands a stop-level route into a walking-level report. Detailed walk paths are looked
        /// up for the first leg, for each later walk between stops and for the leg to the
        /// destination. Their points are inserted as walk items, rows renumbered and stop codes and
        /// names attached, and the total walk time is returned in minutes. Routes of two items or
        /// fewer come back unchanged with zero walk time.
        /// </summary>
        private static ODPathItem AddWalkPointsToPtRouteItemList(PTDijkstraGraph graph, List<PTRouteItem> routeItemList, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!graph.CalculationParams.SaveDijkstra)
                throw new ArgumentException(
                    "Cannot call this method unless you set the 'SaveDijkstra' flag in your CalculationParams");

            double totalWalkTime = 0;

            if (routeItemList == null || routeItemList.Count <= 2)
                return new ODPathItem(routeItemList, 0, 0);

            // The origin's time is set back from the first stop's arrival by that stop's elapsed
            // minutes rounded up; elapsed 4.2 moves it 5 minutes earlier.
            var value = (int) Math.Ceiling(routeItemList[1].Cumulativetime);
            routeItemList[0].StopArrivalTime = routeItemList[0].StopDepartureTime =
                MultipleDistanceDijkstraHelper.MinuteToTime(MultipleDistanceDijkstraHelper.TimeToMin((int) routeItemList[1].StopArrivalTime) -
                                                            value);

            var isVeltetro = graph.CalculationParams.CsvResultFormat == CsvResultFormat.Veltetro || graph.CalculationParams.CsvResultFormat == CsvResultFormat.Tn;

            // The first leg counts as a DRT link when the DRT time stored for this origin and stop
            // equals the elapsed time at the stop. Then no walk path is looked up and the origin
            // and stop alone form the leg. Both DRT checks are skipped for Veltetro and Tn.
            var isDrtLink = !isVeltetro && IsDrtLink(graph, graph.CalculationParams.Network,
                graph.CalculationParams.Origins, routeItemList[0].Point,
                routeItemList[1].Point, routeItemList[1].Cumulativetime);

            var toStopIsDrt = !isVeltetro && StopIsDrtStop(graph.CalculationParams.Network, routeItemList[1].Point);

            // Get the route following the Origin->Stop
            var firstLeg = !isDrtLink ? ( !isVeltetro ? PointToPointWalktimeHelper.RouteFinder(routeItemList[1].Point, routeItemList[0].Point,
                PointToPointWalktimeHelper.PointToPointType.OriginToStop, graph.CalculationParams) : PointToPointWalktimeHelper.RouteFinder(routeItemList[0].Point, PointToPointWalktimeHelper.PointToPointType.OriginToStop, routeItemList[1].Cumulativetime * 60)) : new List<PTRouteItem>
                                  {
                                      routeItemList[0],
                                      routeItemList[1]
                                  };

            // Workaround for checking if total journey time is less than journey time acquired from DRT tool
            if (!isDrtLink & toStopIsDrt && TotalJourneyTimeMoreThanDrtTime(routeItemList[1], firstLeg))
                firstLeg = new List<PTRouteItem>
                    {
                        routeItemList[0],
                        routeItemList[1]
                    };

            // The walk time is summed over the whole leg before its leading point is dropped from
            // the inserted detail.
            totalWalkTime += firstLeg.Sum(o => o.WalkTime);
            if (firstLeg.Count >= 2)
                firstLeg.RemoveAt(0);

            // Keys are route indices after which walk detail is inserted: 0 for the first leg, i -
            // 1 for a walk reaching item i, and Count - 2 for the final leg. The middle loop stops
            // at Count - 3, so these keys cannot collide.
            var items = new Dictionary<int, List<PTRouteItem>>
            {
                {0, firstLeg}
            };
            for (int i = 1; i < routeItemList.Count - 2; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (routeItemList[i].JourneyType == JourneyType.Walk &&
                    i != 1) //No guarantee for walk in first & after end of route being fixed
                {
                    // For Veltetro and Tn the path is found from the point alone, with the elapsed
                    // time between the two items converted to seconds; otherwise from both points.
                    var route2 = (!isVeltetro ? PointToPointWalktimeHelper.RouteFinder(routeItemList[i].Point,
                        routeItemList[i - 1].Point, PointToPointWalktimeHelper.PointToPointType.StopToStop, graph.CalculationParams) : PointToPointWalktimeHelper.RouteFinder(routeItemList[i].Point,
                        PointToPointWalktimeHelper.PointToPointType.StopToStop,
                        Math.Abs(routeItemList[i].Cumulativetime - routeItemList[i - 1].Cumulativetime) * 60));
                    if (route2.Count >= 2)
                        route2.RemoveAt(0);
                    totalWalkTime += route2.Sum(o => o.WalkTime);
                    items.Add(i - 1, route2);
                }
            }

            // The final leg runs between the last stop and the destination. Outside Veltetro and
            // Tn it is looked up with the stop first and then reversed. When it has two or more
            // points, both end points are trimmed, so only inner points are inserted.
            var lastTwoStops = isVeltetro
                ? PointToPointWalktimeHelper.RouteFinder(routeItemList[routeItemList.Count - 1].Point,
                    PointToPointWalktimeHelper.PointToPointType.DestinationToStop, Math.Abs(routeItemList[routeItemList.Count - 1].Cumulativetime - routeItemList[routeItemList.Count - 2].Cumulativetime) * 60)
                : ReverseRoute(PointToPointWalktimeHelper.RouteFinder(routeItemList[routeItemList.Count - 2].Point,
                    routeItemList.Last().Point,
                    PointToPointWalktimeHelper.PointToPointType.DestinationToStop, graph.CalculationParams));
            totalWalkTime += lastTwoStops.Sum(o => o.WalkTime);
            if (lastTwoStops.Count >= 2)
            {
                lastTwoStops.RemoveAt(0);
                lastTwoStops.RemoveAt(lastTwoStops.Count - 1);
            }
            items.Add(routeItemList.Count - 2, lastTwoStops);
            // Merges the original items with the inserted walk points; inserted items carry
            // Cumulativetime -1 and walk time already in minutes, which marks them for the pass
            // below.
            var route = new List<PTRouteItem>();
            for (int i = 0; i < routeItemList.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                route.Add(routeItemList[i]);
                if (items.ContainsKey(i))
                {
                    var tmpR = items[i].Select(item => new PTRouteItem
                        {
                            Description = "walk",
                            Point = item.Point,
                            Distance = item.Distance,
                            Row = 0,
                            Cumulativetime = -1,
                            WalkTime = item.WalkTime / 60d,
                        })
                        .ToList();
                    route.AddRange(tmpR);
                }
            }
            // Rows are numbered from 2, and stop code and name are attached wherever a point's
            // coordinates match a stop. Items with positive elapsed time take their mode from the
            // trip header's vehicle type, or walk. Inserted points take the previous item's
            // elapsed time and departure plus their own walk minutes, e.g. 12.0 + 1.5 = 13.5.
            for (int i = 1; i < route.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                route[i].Row = i + 1;
                if (graph.CalculationParams.PtNetworkMetaData.StopPositionToStop.TryGetValue(route[i].Point.ToKVP(),
                        out Stop stop))
                {
                    route[i].StopId = stop.Code;
                    route[i].StopName = stop.Name;
                }

                if (route[i].Cumulativetime > 0)
                    route[i].JourneyType = route[i].TripHeaderId != -1 && graph.CalculationParams.PtNetworkMetaData
                        .TripHeaderToVt
                        .ContainsKey(route[i].TripHeaderId)
                        ? ToJourneyType(graph.CalculationParams.PtNetworkMetaData.TripHeaderToVt[
                            route[i].TripHeaderId])
                        : JourneyType.Walk;
                else
                {   
                    route[i].Cumulativetime = route[i - 1].Cumulativetime + route[i].WalkTime;
                    route[i].StopArrivalTime = MultipleDistanceDijkstraHelper.MinuteToTime(
                        MultipleDistanceDijkstraHelper.TimeToMin((int) route[i - 1].StopDepartureTime) +
                        (int) Math.Round(route[i].WalkTime));
                    route[i].StopDepartureTime = route[i].StopArrivalTime;
                    route[i].JourneyType = JourneyType.Walk;
                }
            }

            // Final numbering from 1 replaces the pass above, and walk items lose their stop times
            // so only vehicle legs show clock times.
            var rowNumber = 1;
            route.ForeachWithCancellation(r =>
            {
                r.Row = rowNumber++;
                if (r.JourneyType == JourneyType.Walk)
                {
                    r.StopArrivalTime = 0;
                    r.StopDepartureTime = 0;
                    r.NextStopArrivalTime = 0;
                    r.InterStopTime = 0;
                }
            }, cancellationToken);
            // Walk times were summed in seconds, so dividing by 60 reports minutes.
            return new ODPathItem(route, totalWalkTime / 60d, 0);
        }

        /// <summary>
        /// Maps each vehicle type to the journey type of the same name; a value outside the listed
        /// cases maps to None.
        /// </summary>
        internal static JourneyType ToJourneyType(VehicleType v)
        {
            switch (v)
            {
                case VehicleType.Bus:
                    return JourneyType.Bus;
                case VehicleType.CableCar:
                    return JourneyType.CableCar;
                case VehicleType.Coach:
                    return JourneyType.Coach;
                case VehicleType.Ferry:
                    return JourneyType.Ferry;
                case VehicleType.GuidedBusway:
                    return JourneyType.GuidedBusway;
                case VehicleType.Hyperloop:
                    return JourneyType.Hyperloop;
                case VehicleType.LightRail:
                    return JourneyType.LightRail;
                case VehicleType.Metro:
                    return JourneyType.Metro;
                case VehicleType.NationalRail:
                    return JourneyType.NationalRail;
                case VehicleType.None:
                    return JourneyType.None;
                case VehicleType.Plane:
                    return JourneyType.Plane;
                case VehicleType.Taxi:
                    return JourneyType.Taxi;
                case VehicleType.Tram:
                    return JourneyType.Tram;
                case VehicleType.Tube:
                    return JourneyType.Tube;
                case VehicleType.Unknown:
                    return JourneyType.Unknown;
                default:
                    return JourneyType.None;
            }
        }
        /// <summary>
        /// Returns the path of walks and tripTimes from a node to its destination.
        /// </summary>
        private static List<Tuple<int, int, int, int>> PathToDestFromNodeId(PTDijkstraGraph graph, int nodeId, ICollection<int> originNodeIds, CancellationToken cancellationToken = default(CancellationToken))
        {
            // First get the best bus index and available interchanges
            var res = MultipleDistanceDijkstraHelper.BestBus(graph, graph.CalculationParams.Network, nodeId, 0, originNodeIds, false, cancellationToken);
            var busId = res.Item1;
            var busAvailableInterchanges = res.Item2;
            // 2. Take the best bus from the list of bus for each node.
            // 3. Make a list of node id , bus id and the edge used to get there.
            if (busId == -1 || busAvailableInterchanges == -1)
                return null;
            // Each tuple is (node, bus row, edge, slot). The first tuple carries the start entry's
            // own EdgeId. Each later tuple carries the EdgeId of the entry before it, which
            // indexes the new node's Edges and names the edge leading into it from the previous
            // node.
            var edgeId = graph.Node[nodeId].Bus[busId][busAvailableInterchanges].EdgeId;
            var path = new List<Tuple<int, int, int, int>>();
            path.Add(new Tuple<int, int, int, int>(nodeId, busId, edgeId, busAvailableInterchanges));
            // The walk stops at the destination-stop entry, which becomes the last tuple and holds
            // the DestinationId the route builder reads.
            while (nodeId != -1 && !graph.Node[nodeId].Bus[busId][busAvailableInterchanges].IsDestStop)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var destinationNodeIdTmp = graph.Node[nodeId].Bus[busId][busAvailableInterchanges].ParentId;
                var destinationEntryNosTmp = graph.Node[nodeId].Bus[busId][busAvailableInterchanges].EntryNo;
                var edgeIdTmp = graph.Node[nodeId].Bus[busId][busAvailableInterchanges].EdgeId;
                var destinationParentAvailableInterchangesTmp =
                    graph.Node[nodeId].Bus[busId][busAvailableInterchanges].ParentAvailableInterchanges;

                nodeId = destinationNodeIdTmp;
                busId = destinationEntryNosTmp;
                edgeId = edgeIdTmp;
                busAvailableInterchanges = destinationParentAvailableInterchangesTmp;
                // Without an interchange limit the search stores everything in slot 0, so the slot
                // read from the link is replaced with 0.
                if (graph.CalculationParams.MaxNumberOfInterchanges == -1)
                    busAvailableInterchanges = 0;
                // A negative slot means the link cannot be followed, and the path is abandoned
                // with null.
                if (busAvailableInterchanges < 0)
                    return null;
                path.Add(new Tuple<int, int, int, int>(nodeId, busId, edgeId, busAvailableInterchanges));
            }
            return path;
        }

        /// <summary>
        /// Converts path tuples into report items: the origin, one item per stop entry, and the
        /// destination. Each stop's Cumulativetime is the origin's total cost minus that entry's
        /// remaining cost, the minutes elapsed since leaving the origin; total 40 and remaining 25
        /// give 15. Clock fields are produced with MinuteToTime. A null or empty path gives an
        /// empty list.
        /// </summary>
        private static List<PTRouteItem> RouteToPtRouteItemList(PTDijkstraGraph graph,
            IList<Tuple<int, int, int, int>> route, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (route == null || route.Count == 0)
                return new List<PTRouteItem>();
            var routeItems = new List<PTRouteItem>();
            var firstItem = route.First();
            var nodeId = firstItem.Item1;
            var busId = firstItem.Item2;
            var edgeId = firstItem.Item3;
            var busAvailableInterchanges = firstItem.Item4;
            var costToNearestDestination =
                graph.Node[nodeId].Bus[busId][busAvailableInterchanges].CostToNearestDestination;
            // The origin point is found by reverse lookup in NodeIdOfOrigin, so the first tuple
            // must be an origin node; First throws otherwise.
            var originId = graph.NodeIdOfOrigin.First(p => p.Value == nodeId).Key;
            var origin = graph.CalculationParams.Origins.First(o => o.Id == originId);
            // 1. add the origin.
            routeItems.Add(new PTRouteItem
            {
                Cumulativetime = costToNearestDestination >= double.MaxValue ? double.MaxValue : 0,
                JourneyType = JourneyType.Walk,
                Point = new PrivoraPoint(origin),
                TripHeaderId = -1,
                StopArrivalTime = 0,
                StopDepartureTime = 0,
                NextStopArrivalTime = 0,
                NextStopId = -1,
                InterStopTime = 0,
                Description = "Origin"
            });

            // 2. add the stops in between

            for (int i = 1; i < route.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var (item1, item2, item3, item4) = route[i];
                nodeId = item1;
                busId = item2;
                edgeId = item3;
                busAvailableInterchanges = item4;
                // A -1 node ends the path early, and the items so far are returned without a
                // destination item.
                if (nodeId == -1) return routeItems;
                var node = graph.Node[nodeId].Bus[busId][busAvailableInterchanges];
                TripTime currentNode;
                Stop stop;
                var journeyType = JourneyType.Walk;
                if (node.TripTimeIndex != -1)
                {
                    currentNode = graph.CalculationParams.Network.TripTimes[node.TripTimeIndex];
                    stop = graph.CalculationParams.PtNetworkMetaData.StopIdToStop[currentNode.StopId];
                    // The mode comes from the trip header's vehicle type unless the edge into this
                    // stop is a walk; if reading that edge throws, the vehicle type is applied
                    // without the walk check.
                    try
                    {
                        if (!graph.Node[nodeId].Edges[edgeId].IsWalk && graph.CalculationParams.PtNetworkMetaData.TripHeaderToVt
                                .ContainsKey(currentNode.TripHeaderId))
                            journeyType =
                                ToJourneyType(
                                    graph.CalculationParams.PtNetworkMetaData.TripHeaderToVt[currentNode.TripHeaderId]);
                    }
                    catch
                    {
                        if (graph.CalculationParams.PtNetworkMetaData.TripHeaderToVt.ContainsKey(currentNode.TripHeaderId))
                            journeyType =
                                ToJourneyType(
                                    graph.CalculationParams.PtNetworkMetaData.TripHeaderToVt[currentNode.TripHeaderId]);
                    }
                }
                else
                {
                    // Walk-bus entries have no trip time, so a blank one is built; its times come
                    // from the presence time when one was set and stay 0 otherwise.
                    currentNode = new TripTime
                    {
                        ArrivalTime = 0, DepartureTime = 0, NextStopArrivalTime = 0, NextStopDepartureTime = 0,
                        NextStopId = -1, PTNetworkId = 0, StopId = -1, TripHeaderId = -1, TripTimeId = -1,
                        VehicleType = VehicleType.None
                    };
                    if (node.IsWalkBus)
                    {
                        stop = graph.CalculationParams.PtNetworkMetaData.StopIdToStop[graph.Node[nodeId].StopId];
                        if (node.WalkBusPresenceSet)
                        {
                            currentNode.ArrivalTime = (int) Math.Round(node.WalkBusPresence);
                            currentNode.DepartureTime = (int) Math.Round(node.WalkBusPresence);
                            currentNode.NextStopArrivalTime = currentNode.DepartureTime;
                        }
                    }
                    else
                        throw new Exception("Stop nodes must either include TripTime or be a WalkBus");
                }

                var arrivalTime = currentNode.ArrivalTime;
                var departureTime = currentNode.DepartureTime;
                // An unreachable cost on either side keeps MaxValue instead of producing a
                // meaningless difference.
                var c = costToNearestDestination - node.CostToNearestDestination;
                if (costToNearestDestination >= double.MaxValue || node.CostToNearestDestination >= double.MaxValue)
                    c = double.MaxValue;
                // InterStopTime is the time to the next stop only when a next-stop arrival is
                // known; otherwise it is 0.
                var item = new PTRouteItem
                {
                    Cumulativetime = c,
                    JourneyType = journeyType,
                    Point = new PrivoraPoint(stop.XCoord, stop.YCoord) {Id = stop.Id},
                    TripHeaderId = currentNode.TripHeaderId,
                    StopArrivalTime = MultipleDistanceDijkstraHelper.MinuteToTime(arrivalTime),
                    StopDepartureTime = MultipleDistanceDijkstraHelper.MinuteToTime(departureTime),
                    NextStopArrivalTime = MultipleDistanceDijkstraHelper.MinuteToTime(currentNode.NextStopArrivalTime),
                    NextStopId = currentNode.NextStopId,
                    InterStopTime =
                        currentNode.NextStopArrivalTime > 0 ? currentNode.NextStopArrivalTime - departureTime : 0,
                    Description = "Stop",
                    StopId = stop.Code,
                    StopName = stop.Name
                };

                routeItems.Add(item);
            }

            // 3.Find the walking distance to the destination.
            var lastArrivalTime = (int) Math.Round(
                MultipleDistanceDijkstraHelper.TimeToMin((int) routeItems.Last().StopArrivalTime) + costToNearestDestination -
                routeItems.Last().Cumulativetime);

            // 4. add the destination.
            var lastEntry = route.Last();
            var destinationId = graph.Node[lastEntry.Item1].Bus[lastEntry.Item2][lastEntry.Item4].DestinationId;
            if (!graph.Destinations.ContainsKey(destinationId))
                throw new IndexOutOfRangeException("Id of destination is not found");
            // The destination's arrival is the last stop's arrival plus the cost still left from
            // it, total minus elapsed, e.g. 500 + (40 - 32) = 508. InterStopTime here is that last
            // leg, zero when the total is not positive.
            routeItems.Add(new PTRouteItem
            {
                Cumulativetime = costToNearestDestination,
                JourneyType = JourneyType.Walk,
                Point = new PrivoraPoint(graph.Destinations[destinationId]),
                TripHeaderId = -1,
                StopArrivalTime = MultipleDistanceDijkstraHelper.MinuteToTime(lastArrivalTime),
                StopDepartureTime = -1,
                NextStopArrivalTime = -1,
                InterStopTime = costToNearestDestination > 0
                    ? costToNearestDestination - routeItems.Last().Cumulativetime
                    : 0,
                Description = "Destination"
            });

            return routeItems;
        }

        /// <summary>
        /// Seeds the search from the stops around each destination and returns the heap. For every
        /// bus row at such a stop, the last slot gets the walk from the stop, converted from
        /// seconds to minutes, as its cost. This happens when the row is a walk bus or its trip
        /// arrives early enough to finish the walk by the latest arrival; other rows are marked
        /// unreachable. Example: latest arrival 36000 s is minute 600; arrival 590 plus a
        /// 7.4-minute walk rounds to 597, so it is seeded.
        /// </summary>
        private static MinHeapGeneric<Tuple<int, int, int>> AddDestinationStops(PTDijkstraGraph graph,
            Dictionary<int, Dictionary<int, double>> destinationStops, CancellationToken cancellationToken = default(CancellationToken))
        {
            // for each stop 
            // for the each of the destinations associated with the each stop.
            // put it on the heap
            var heap = new MinHeapGeneric<Tuple<int, int, int>>();
            destinationStops.ForeachWithCancellation(destinationStop =>
            {
                var destId = destinationStop.Key;
                foreach (var stopEntry in destinationStop.Value)
                {
                    var weight = stopEntry.Value / 60;
                    var nodeId = graph.NodeIdOfStop[stopEntry.Key];
                    for (var entryNo = 0; entryNo < graph.Node[nodeId].Bus.Count; entryNo++)
                    {
                        if (graph.Node[nodeId].Bus[entryNo][graph.CalculationParams.BusItemsPerBus - 1].IsWalkBus ||
                            MultipleDistanceDijkstraHelper.TripTime(graph, graph.CalculationParams.Network, nodeId, entryNo).ArrivalTime +
                            Math.Round(weight) <= (int) (graph.CalculationParams.ArrivalTimeInSecond / 60d))
                        {
                            graph.Node[nodeId].Bus[entryNo][graph.CalculationParams.BusItemsPerBus - 1].CostToNearestDestination = weight;
                            graph.Node[nodeId].Bus[entryNo][graph.CalculationParams.BusItemsPerBus - 1].DestinationId = destId;
                            // ParentId holds the destination id here, and EntryNo and EdgeId are
                            // -1, so these entries end every parent chain.
                            graph.Node[nodeId].Bus[entryNo][graph.CalculationParams.BusItemsPerBus - 1].ParentId = destId;
                            graph.Node[nodeId].Bus[entryNo][graph.CalculationParams.BusItemsPerBus - 1].EntryNo = -1;
                            graph.Node[nodeId].Bus[entryNo][graph.CalculationParams.BusItemsPerBus - 1].EdgeId = -1;
                            graph.Node[nodeId].Bus[entryNo][graph.CalculationParams.BusItemsPerBus - 1].AvailableInterchanges =
                                graph.CalculationParams.MaxNumberOfInterchanges;
                            graph.Node[nodeId].Bus[entryNo][graph.CalculationParams.BusItemsPerBus - 1].ParentAvailableInterchanges =
                                graph.CalculationParams.MaxNumberOfInterchanges;
                            // Heap states carry MaxNumberOfInterchanges as their slot; with no
                            // limit that is -1, which PtDijkstra reads as slot 0.
                            heap.Add(new Tuple<int, int, int>(nodeId, entryNo, graph.CalculationParams.MaxNumberOfInterchanges), weight);
                        }
                        else
                        {
                            // Rows that cannot finish in time are unlinked, so they are neither
                            // seeded nor taken as reached.
                            graph.Node[nodeId].Bus[entryNo][graph.CalculationParams.BusItemsPerBus - 1].ParentId = -1;
                            graph.Node[nodeId].Bus[entryNo][graph.CalculationParams.BusItemsPerBus - 1].CostToNearestDestination = double.MaxValue;
                        }
                    }
                }
            }, cancellationToken);

            return heap;
        }

        /// <summary>
        /// Adds one use per trip header for this route. A header appearing in several items counts
        /// once, and ids of 0 or below, such as the -1 on walk items, are ignored. A null route
        /// adds nothing. The lock is needed because parallel workers in MultiThreadCalc call this
        /// at the same time.
        /// </summary>
        private static void CalculateNumberOfUsagesOfServices(IList<PTRouteItem> route, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (route == null)
                return;
            var checkedHeaderIdsInCurrentRoute = new List<int>();
            route.ForeachWithCancellation(routeItem =>
            {
                var tripHeaderId = routeItem.TripHeaderId;
                if (routeItem.TripHeaderId > 0 && !checkedHeaderIdsInCurrentRoute.Contains(tripHeaderId))
                {
                    checkedHeaderIdsInCurrentRoute.Add(tripHeaderId);
                    lock (NumberOfUsagesOfServicesLock)
                    {
                        if (NumberOfUsagesOfServices.ContainsKey(tripHeaderId))
                        {
                            NumberOfUsagesOfServices[tripHeaderId]++;
                        }
                        else
                        {
                            NumberOfUsagesOfServices.Add(tripHeaderId, 1);
                        }
                    }
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Appends one node per origin after the search has run and links it to its cheapest stop.
        /// For each stop in the origin's walk table, the walk is rounded up to the sampling step
        /// and the best row at that stop for that time is found, cached per stop node and time. The
        /// cost is walk minutes plus that entry's remaining cost, plus the stop-hopping penalty
        /// when the entry's presence is set. The lowest cost wins; ties keep the stop seen first.
        /// </summary>
        private static void AddOriginsToGraph(PTDijkstraGraph graph, IEnumerable<PrivoraPoint> origins, bool timeSampling = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            var bestBusIds = new Dictionary<int, Dictionary<int, Tuple<int, int>>>();
            origins.ForeachWithCancellation(origin =>
            {
                // The new node's id is the current node count, so origins sit after all stop nodes
                // and are not touched by the search that already ran.
                var id = graph.Node.Count;
                graph.NodeIdOfOrigin.Add(origin.Id, id);
                double min = double.MaxValue;
                var minid = -1;
                int minBus = -1;
                var minAvailableInterchanges = -1;

                graph.OriginToStops[origin.Id].ForeachWithCancellation(pair =>
                {
                    var stopId = pair.Key;
                    var stopNodeId = graph.NodeIdOfStop[stopId];
                    // Only the row lookup uses the rounded time: 250 s is 4.17 minutes and with
                    // step 5 becomes 5, while the cost below keeps 4.17.
                    var time = MapToNumber(pair.Value / 60d, graph.CalculationParams.OriginToStopTimeSampling);
                    var onlyWalkBus = !graph.OriginToDRTDropOffPoints.ContainsKey(origin.Id);
                    var bestBusId = MultipleDistanceDijkstraHelper.BestBus(graph, graph.CalculationParams.Network, stopNodeId, time, new HashSet<int>(), onlyWalkBus, cancellationToken);
                    if (!bestBusIds.ContainsKey(stopNodeId))
                    {
                        bestBusIds.Add(stopNodeId, new Dictionary<int, Tuple<int, int>>
                        {
                            {time, new Tuple<int, int>(bestBusId.Item1, bestBusId.Item2)}
                        });
                    }
                    else if (!bestBusIds[stopNodeId].ContainsKey(time))
                    {
                        bestBusIds[stopNodeId].Add(time, new Tuple<int, int>(bestBusId.Item1, bestBusId.Item2));
                    }
                    var resBus = bestBusIds[stopNodeId][time];
                    // Cost through this stop, e.g. 4.17 + 30 = 34.17 for an entry 30 minutes from
                    // the destination; a lookup that found no row gives MaxValue.
                    var val = resBus.Item1 >= 0
                        ? pair.Value / 60d + graph.Node[stopNodeId].Bus[resBus.Item1][resBus.Item2].CostToNearestDestination +
                          (graph.Node[stopNodeId].Bus[resBus.Item1][resBus.Item2].WalkBusPresenceSet
                              ? graph.CalculationParams.StopHoppingPenalty
                              : 0)
                        : double.MaxValue;

                    if (val < min)
                    {
                        min = val;
                        minid = stopId;
                        minBus = resBus.Item1;
                        minAvailableInterchanges = resBus.Item2;
                    }
                }, cancellationToken);

                // No stop could be used, so the origin node gets a single row of unreachable
                // entries and later lookups see no reachable entry.
                if (minid == -1)
                {
                    var node = new PTNode
                    {
                        Bus = new List<PTPathFindingEntry[]> { new PTPathFindingEntry[graph.CalculationParams.BusItemsPerBus] },
                        Edges = new List<PTEdge>(),
                        StopId = -1
                    };
                    for (var i = 0; i < graph.CalculationParams.BusItemsPerBus; i++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        node.Bus[0][i] = new PTPathFindingEntry
                        {
                            CostToNearestDestination = double.MaxValue,
                            EdgeId = -1,
                            EntryNo = -1,
                            Met = false,
                            ParentId = -1,
                            TripTimeIndex = -1,
                            AvailableInterchanges = i,
                            ParentAvailableInterchanges = i
                        };
                    }
                    graph.Node.Add(node);
                }
                else
                {
                    var stopId = graph.NodeIdOfStop[minid];
                    var entryNo = minBus;
                    var cost = min;
                    var originNode = new PTNode
                    {
                        Bus = new List<PTPathFindingEntry[]> { new PTPathFindingEntry[graph.CalculationParams.BusItemsPerBus] },
                        StopId = -1
                    };
                    for (var i = 0; i < graph.CalculationParams.BusItemsPerBus; i++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // Only the slot in which the best row was found is linked. Its ParentId
                        // and EntryNo point at that stop's row, so the route builders continue
                        // from the stop; the other slots stay unreachable.
                        if (i == minAvailableInterchanges)
                            originNode.Bus[0][i] = new PTPathFindingEntry
                            {
                                CostToNearestDestination = cost,
                                DestinationId = graph.Node[stopId].Bus[entryNo][i].DestinationId,
                                EdgeId = 0,
                                EntryNo = entryNo,
                                Met = true,
                                ParentId = stopId,
                                TripTimeIndex = -1,
                                AvailableInterchanges = i,
                                ParentAvailableInterchanges = i
                            };
                        else
                        {
                            originNode.Bus[0][i] = new PTPathFindingEntry
                            {
                                CostToNearestDestination = double.MaxValue,
                                EdgeId = -1,
                                EntryNo = -1,
                                Met = false,
                                ParentId = -1,
                                TripTimeIndex = -1,
                                AvailableInterchanges = i,
                                ParentAvailableInterchanges = i
                            };
                        }
                    }

                    graph.Node.Add(originNode);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Turns an arrive-by route back to the traveller's direction. Items are reversed and each
        /// elapsed time becomes total minus its value; total 40 and an item at 15 give 25. Clock
        /// times of vehicle items are mirrored with the same window formula ReverseTripTimes
        /// applied, which undoes it. Walk items keep their times, and routes with fewer than two
        /// items are returned as they are.
        /// </summary>
        private static PTResult ReversePtResult(PTDijkstraGraph graph, PTResult previousResult, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (previousResult.Route.Count < 2) return previousResult;
            previousResult.Route = previousResult.Route.AsEnumerable().Reverse().ToList();
            var totalTime = previousResult.Route.First().Cumulativetime;
            var intervalStart = graph.CalculationParams.DepartureTimeInSecond / 60;
            var intervalStop = graph.CalculationParams.ArrivalTimeInSecond / 60;
            previousResult.Route.ForeachWithCancellation(t =>
            {
                t.Cumulativetime = totalTime - t.Cumulativetime;
                if (t.JourneyType != JourneyType.Walk)
                {
                    t.StopArrivalTime = MultipleDistanceDijkstraHelper.MinuteToTime(intervalStop + intervalStart -
                                                                                    MultipleDistanceDijkstraHelper.TimeToMin(
                                                                                        (int) t.StopArrivalTime));
                    t.StopDepartureTime = MultipleDistanceDijkstraHelper.MinuteToTime(intervalStop + intervalStart -
                                                                                      MultipleDistanceDijkstraHelper.TimeToMin(
                                                                                          (int) t.StopDepartureTime));
                }
            }, cancellationToken);
            return previousResult;
        }

        /// <summary>
        /// Snaps a value to a multiple of accuracy: up when upper is true and the value is not
        /// already a multiple, otherwise down. With accuracy 5, 7.3 gives 10, 10 gives 10, and 7.3
        /// with upper false gives 5.
        /// </summary>
        private static int MapToNumber(double number, int accuracy, bool upper = true)
        {
            return ((int) (number / accuracy)) * accuracy + (upper ? (number % accuracy > 0 ? accuracy : 0) : 0);
        }

        /// <summary>
        /// Fills the origin-side tables in order. Origin-to-stop walks take all but the last five
        /// progress units of the slice and DRT drop-off times take those five. OriginToStops is
        /// then updated from the drop-offs, and finally the origin stops relevant to each
        /// destination are found. The last step reads OriginToStops after that update, so drop-off
        /// stops can count as relevant.
        /// </summary>
        private static void OriginToStopsAndDRTs(PTDijkstraGraph graph, PTCalculationParams cp, PTNetwork network, Dictionary<string, PrivoraFeature> features, List<PrivoraPoint> origins, List<PrivoraPoint> destinations, int progressStart, int progressSlice, int currentStep, int totalSteps, CancellationToken cancellationToken = default(CancellationToken))
        {
            NotifierMethod(new ProgressNotifierParams(1, currentStep, $"Making Graph: {PointToPointWalktimeHelper.PointToPointType.OriginToStop}", progressStart, 1, totalSteps));
            graph.OriginToStops = PointToPointWalktimeHelper.ODToStopsWalkTime(cp, features, origins.ToArray(), network.Stops,
                                PointToPointWalktimeHelper.PointToPointType.OriginToStop, progressStart, progressSlice - 5, currentStep, totalSteps, Notifier, cancellationToken: cancellationToken);

            graph.OriginToDRTDropOffPoints = PointToPointWalktimeHelper.DRTCalculation(features, network.Routes.Cast<DRTRoute>().ToArray(), origins, progressStart + progressSlice - 5,
                                5, currentStep + 1, totalSteps, Notifier, cancellationToken: cancellationToken);

            // Update OriginToStops and OriginToDRTDropOffPoints
            PointToPointWalktimeHelper.UpdateOriginToStopUsingDRT(graph.OriginToStops, graph.OriginToDRTDropOffPoints, cancellationToken);

            graph.DestinationsRelevantOrignsStops = PointToPointWalktimeHelper.FindOriginStopWhichAreRelatedToSpecificDestination(
                destinations, graph.LimiteNumberOfDestinationPerEachOrigin, graph.OriginToStops.ToDictionary(o => o.Key,
                    o => new HashSet<int>(o.Value.Select(v => v.Key))), cancellationToken);
        }

        /// <summary>
        /// Tells whether the leg from origin to stop was the DRT ride. It finds both points by
        /// coordinates and compares the stored DRT time for the pair with value, the elapsed
        /// minutes at the stop, in seconds, within 0.01; value 12.5 matches a stored 750. A point
        /// not found, through First throwing or Find giving null, or any other exception returns
        /// false.
        /// </summary>
        private static bool IsDrtLink(PTDijkstraGraph graph, PTNetwork network, IEnumerable<PrivoraPoint> originss, PrivoraPoint origin, PrivoraPoint stop, double value)
        {
            try
            {
                var orgId = originss.First(o => o.HasSameCoordinationWith(origin)).Id;
                var stopId = network.Stops.Find(o => o.HasSameCoordinationWith(stop)).Id;
                if (
                    !graph.OriginToDRTDropOffPoints.Any() || !graph.OriginToDRTDropOffPoints.ContainsKey(orgId) || !graph.OriginToDRTDropOffPoints[orgId].ContainsKey(stopId))
                {
                    return false;
                }
                return Math.Abs(graph.OriginToDRTDropOffPoints[orgId][stopId] - value * 60) < 0.01;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True only when the stop found at these coordinates is a DRTStop; no match yields null,
        /// which the type test rejects.
        /// </summary>
        private static bool StopIsDrtStop(PTNetwork network, PrivoraPoint stop)
        {
            try
            {
                return network.Stops.Find(o => o.HasSameCoordinationWith(stop)) is DRTStop;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// True when the walking path's total, summed in seconds and turned into minutes, exceeds
        /// the elapsed time at the stop by more than 0.1; 780 s is 13 minutes against 12.5, so
        /// true.
        /// </summary>
        private static bool TotalJourneyTimeMoreThanDrtTime(PTRouteItem pTRouteItem, IEnumerable<PTRouteItem> originToFirstStop)
        {
            return originToFirstStop.Sum(j => j.WalkTime) / 60 - pTRouteItem.Cumulativetime > 0.1;
        }
        /// <summary>
        /// Seeds the heap only from the stops of the given destinations and stores them by id for
        /// the route builder; duplicate destination ids make ToDictionary throw. MultiThreadCalc
        /// passes one destination per copy.
        /// </summary>
        private static void AddDestinationsToGraph(PTDijkstraGraph graph, List<PrivoraPoint> destinations, CancellationToken cancellationToken = default(CancellationToken))
        {
            var ids = destinations.Select(d => d.Id);
            var tmpDesStops =
                graph.DestinationsToStops.Where(d => ids.Contains(d.Key)).ToDictionary(d => d.Key, d => d.Value);

            graph.Heap = AddDestinationStops(graph, tmpDesStops, cancellationToken);
            graph.Destinations = destinations.ToDictionary(dest => dest.Id, dest => dest);
        }

        /// <summary>
        /// Adds a walk edge to each stop's node for every other stop in its walk table, with the
        /// cost in minutes and PreviousNodeId set to the other stop, so the edge stands for walking
        /// from there to here. A stop's link to itself is skipped.
        /// </summary>
        private static void AddStopToStops(PTDijkstraGraph graph, CancellationToken cancellationToken = default(CancellationToken))
        {
            graph.StopsToStops.ForeachWithCancellation(stopStop =>
            {
                int n1 = graph.NodeIdOfStop[stopStop.Key];
                foreach (var v in stopStop.Value)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var x = graph.NodeIdOfStop[v.Key];
                    if (x == n1) continue;
                    var edge = v.Value / 60d;
                    graph.Node[n1].Edges.Add(new PTEdge {IsWalk = true, WalkCost = edge, PreviousNodeId = x});
                }
            }, cancellationToken);

            // Caps how many bus rows a node may grow to when the search appends walk-bus rows;
            // correctness 2 allows 30.
            graph.Node.ForeachWithCancellation(node =>
            {
                node.MaxWalkBusCount = graph.CalculationParams.StopHoppingCorrectness * 15;
            }, cancellationToken);
        }

        /// <summary>
        /// Creates one node per stop and one row of BusItemsPerBus entries per trip time, at the
        /// stop it calls at. It adds a trip edge on the next stop's node pointing back at this one.
        /// Each node's edges are then sorted by arrival time and its rows by trip arrival, and
        /// BusEdgeCount and NormalBusCount record those counts. Finally one walk-bus row is
        /// appended to every node, so the counts mark where walk edges and walk-bus rows begin.
        /// </summary>
        private static void AddStopsToGraph(PTDijkstraGraph graph, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Stop id 0 maps to node -1, so a trip time whose next stop is 0 gets no edge;
            // ReverseTripTimes writes 0 at the end of each reversed trip.
            graph.NodeIdOfStop.Add(0, -1);

            graph.CalculationParams.Network.Stops.ForeachWithCancellation(stop =>
            {
                var node = new PTNode
                {
                    StopId = stop.StopId,
                };
                var id = graph.Node.Count;
                graph.Node.Add(node);
                graph.NodeIdOfStop.Add(node.StopId, id);
            }, cancellationToken);

            for (var tts = 0; tts < graph.CalculationParams.Network.TripTimes.Count; tts++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var tripTime = graph.CalculationParams.Network.TripTimes[tts];
                var previousNodeId = graph.NodeIdOfStop[tripTime.StopId];
                var tmp = new PTPathFindingEntry[graph.CalculationParams.BusItemsPerBus];
                for (int i = 0; i < graph.CalculationParams.BusItemsPerBus; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    tmp[i] = new PTPathFindingEntry
                    {
                        TripTimeIndex = tts,
                        AvailableInterchanges = i
                    };
                }
                graph.Node[previousNodeId].Bus.Add(tmp);

                var destinationNode = graph.NodeIdOfStop[tripTime.NextStopId];
                if (destinationNode != -1)
                   graph.Node[destinationNode].Edges.Add(new PTEdge
                    {
                        IsWalk = false,
                        TripHeaderId = tripTime.TripHeaderId,
                        PreviousNodeId = previousNodeId,
                        DepartureTimeFromPrevStop = tripTime.DepartureTime,
                        ArrivalTimeToCurrentStop = tripTime.NextStopArrivalTime
                    });
            }

            graph.Node.ForeachWithCancellation(node =>
            {
                node.Edges = node.Edges.OrderBy(e => e.ArrivalTimeToCurrentStop).ToList();
                node.BusEdgeCount = node.Edges.Count;
                // Sorting runs before any walk-bus row is appended, so every row it reads has a
                // trip time index set by the loop above.
                node.Bus = node.Bus.OrderBy(b => graph.CalculationParams.Network.TripTimes[b[0].TripTimeIndex].ArrivalTime)
                    .ToList();
                node.NormalBusCount = node.Bus.Count;
            }, cancellationToken);

            // Every stop node ends with one walk-bus row that has no presence yet.
            // AddDestinationStops may seed it at stops near a destination, and the search links it
            // over walk edges.
            graph.Node.ForeachWithCancellation(node =>
            {
                var tmp = new PTPathFindingEntry[graph.CalculationParams.BusItemsPerBus];
                for (int i = 0; i < graph.CalculationParams.BusItemsPerBus; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    tmp[i] = new PTPathFindingEntry
                    {
                        IsWalkBus = true,
                        AvailableInterchanges = i
                    };
                }
                node.Bus.Add(tmp);
            }, cancellationToken);
            Memory.ReEvaluateWorkingSet();
        }

        /// <summary>
        /// Runs the backward search from the seeded heap. Each popped state (node, row, slot)
        /// carries its cost to the destination, and every edge arriving at that node is tried. For
        /// each candidate row at the edge's start, a cost is worked out by the case rules below and
        /// written with its links if lower. It ends when the heap empties or every stop in
        /// stopsToMeet has been popped. It also ends when a popped cost exceeds
        /// maxTotalJourneyTime, which clears the heap.
        /// </summary>
        private static void PtDijkstra(PTDijkstraGraph graph, MinHeapGeneric<Tuple<int, int, int>> heap, int maxTotalJourneyTime,
            ICollection<int> stopsToMeet, IDictionary<int, int> stopIdOfNode, CancellationToken cancellationToken = default(CancellationToken))
        {
            // MaxNumberOfInterchanges of -1 means no limit; then only slot 0 of each row is used.
            var hasInterchangeLimit = graph.CalculationParams.MaxNumberOfInterchanges != -1;
            while (!heap.Empty() && stopsToMeet.Any())
            {
                cancellationToken.ThrowIfCancellationRequested();
                var item = heap.PopMinItem();
                var nodeId = item.Key.Item1;
                var busId = item.Key.Item2;
                var busAvailableInterchanges = hasInterchangeLimit
                    ? item.Key.Item3
                    : 0;
                var totalCostUntilNow = item.Value;
                // Costs come off the min-heap in rising order, so once one is over the limit none
                // left can be within it.
                if (totalCostUntilNow > maxTotalJourneyTime)
                {
                    heap.Clear();
                    return;
                }

                var parentNode = graph.Node[nodeId];
                if (parentNode.Met) continue;

                var parentEntry = parentNode.Bus[busId][busAvailableInterchanges];
                var tripTimeIndex = graph.Node[nodeId].Bus[busId][0].TripTimeIndex;
                var parentCurrentStop = tripTimeIndex == -1
                    ? null
                    : graph.CalculationParams.Network.TripTimes[tripTimeIndex];
                var currentNodeTuple =
                    new Tuple<int, int, int>(nodeId, busId, busAvailableInterchanges);
                var stopId = stopIdOfNode[nodeId];
                // stopsToMeet holds the stops near this run's origins; removing each reached stop
                // lets the loop end once all of them are reached.
                stopsToMeet.Remove(stopId);
                var parentIsWalkBus = parentEntry.IsWalkBus;

                var edgeIndex = 0;
                var maxEdgeIndex = parentNode.Edges.Count;
                // For a trip row, only trip edges in a window around this trip's arrival are
                // tried, bounded by lookups at 25 minutes before and 1 minute after; walk-bus rows
                // try every edge.
                if (!parentEntry.IsWalkBus)
                {
                    var departureTimeFromParent = parentCurrentStop.ArrivalTime;
                    edgeIndex = parentNode.FindBusEdgeIndex(departureTimeFromParent - 25, false, cancellationToken);
                    maxEdgeIndex = parentNode.FindBusEdgeIndex(departureTimeFromParent + 1, true, cancellationToken);
                }

                for (var edgeId = 0; edgeId < parentNode.Edges.Count; edgeId++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (edgeId < edgeIndex) continue;

                    // The upper bound applies only below BusEdgeCount, so walk edges, stored after
                    // all trip edges, are always tried.
                    if (edgeId > maxEdgeIndex && edgeId < parentNode.BusEdgeCount) continue;
                    var edge = parentNode.Edges[edgeId];
                    var previousNodeId = edge.PreviousNodeId;
                    double penalty = double.MaxValue;
                    var previousNode = graph.Node[previousNodeId];

                    #region Interchange penalty

                    // penalty stays MaxValue for walk-bus rows; it is read only in the trip-row
                    // case further down, where it is 0 or the interchange penalty, plus any
                    // stop-hopping penalty.
                    if (!parentEntry.IsWalkBus)
                    {
                        penalty = 0;
                        if (parentCurrentStop.TripHeaderId !=
                            edge.TripHeaderId) // change of the bus from previous to current.
                            penalty = graph.CalculationParams.InVehicleInterchangePenalty;
                    }

                    if (edge.IsWalk && parentEntry.SelectedByWalk)
                        penalty += graph.CalculationParams.StopHoppingPenalty;

                    #endregion

                    var walkBusPresenceUpdated = false;
                    var otherBusId = 0;
                    var maxOtherBusId = previousNode.Bus.Count;

                    // With a known time at this stop, candidate rows at the edge's start are
                    // limited to those around that time minus the edge's cost. Arrival 600 and a
                    // 4.2-minute walk give 600 - 5 = 595, bounded by lookups at 555 and 596. A
                    // walk bus without presence tries all rows.
                    if (!parentEntry.IsWalkBus || parentEntry.WalkBusPresenceSet)
                    {
                        var departureTime = (int)(parentEntry.IsWalkBus
                            ? parentEntry.WalkBusPresence
                            : parentCurrentStop.ArrivalTime);
                        var departureDelay = edge.IsWalk ? (int) Math.Ceiling(edge.WalkCost) : edge.TripCost;
                        departureTime -= departureDelay;
                        otherBusId = previousNode.FindBusIndex(graph.CalculationParams.Network, departureTime - 40, false, cancellationToken);
                        maxOtherBusId = previousNode.FindBusIndex(graph.CalculationParams.Network, departureTime + 1, true, cancellationToken);
                    }

                    for (var previousBusId = 0;
                        previousBusId < previousNode.Bus.Count;
                        previousBusId++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        if (previousBusId < otherBusId) continue;

                        // As with edges, the upper bound covers only trip rows; walk-bus rows past
                        // NormalBusCount are always tried.
                        if (previousBusId > maxOtherBusId &&
                            previousBusId < previousNode.NormalBusCount) continue;
                        var availableInterchanges = busAvailableInterchanges;
                        var previousNodePotentialParentEntry =
                            previousNode.Bus[previousBusId][availableInterchanges];
                        var potentialParentTripTimeIndex = previousNode
                            .Bus[previousBusId][0]
                            .TripTimeIndex;
                        var previousNodePotentialEdgeTime = potentialParentTripTimeIndex == -1
                            ? null
                            : graph.CalculationParams.Network.TripTimes[potentialParentTripTimeIndex];
                        #region InterChangeSetup
                        // Slots count interchanges still allowed. Moving to a candidate on another
                        // trip header, or from a trip row to a walk bus, uses one, so slot 2
                        // becomes 1. A negative slot means the limit is exceeded and the candidate
                        // is skipped; otherwise the entry in the new slot is the one updated.
                        if (hasInterchangeLimit)
                        {
                            var parentIsBus = !parentEntry.IsWalkBus;
                            var potentialParentIsBus = !previousNodePotentialParentEntry.IsWalkBus;
                            if (parentIsBus && potentialParentIsBus)
                            {
                                if (parentCurrentStop.TripHeaderId != previousNodePotentialEdgeTime.TripHeaderId)
                                {
                                    availableInterchanges--;
                                }
                            }
                            else if (!potentialParentIsBus && parentIsBus)
                            {
                                availableInterchanges--;
                            }

                            if (availableInterchanges < 0) continue;
                            previousNodePotentialParentEntry = previousNode
                                .Bus[previousBusId][availableInterchanges];
                            potentialParentTripTimeIndex = previousNode
                                .Bus[previousBusId][0].TripTimeIndex;
                            previousNodePotentialEdgeTime = potentialParentTripTimeIndex == -1
                                ? null
                                : graph.CalculationParams.Network.TripTimes[potentialParentTripTimeIndex];
                        }
                        #endregion

                        // A settled candidate entry is not changed again.
                        if (previousNodePotentialParentEntry.Met) continue;
                        if (previousNodePotentialParentEntry.ParentId == nodeId &&
                            previousNodePotentialParentEntry.EntryNo == busId &&
                            previousNodePotentialParentEntry.EdgeId == edgeId) continue;
                        var newRoute = double.MaxValue;
                        var potentialParentIsWalkBus = previousNodePotentialParentEntry.IsWalkBus;
                        // A walk-bus row can only be reached over a walk edge.
                        if (potentialParentIsWalkBus && !edge.IsWalk) continue;
                        switch (parentIsWalkBus)
                        {
                            // This trip is boarded after walking from a walk-bus candidate. If the
                            // candidate's presence is known, the slack is departure minus presence
                            // plus walk and must not be negative. Departure 600, presence 590 and
                            // walk 6 give slack 4, for a cost of current + 4 + 6.
                            case false when edge.IsWalk && potentialParentIsWalkBus:
                            {
                                // walking to a bus
                                var presence = 0d;
                                if (previousNodePotentialParentEntry.WalkBusPresenceSet)
                                {
                                    presence =
                                        parentCurrentStop.DepartureTime -
                                        (previousNodePotentialParentEntry.WalkBusPresence + edge.WalkCost);
                                    if (presence < 0)
                                    {
                                        continue;
                                    }
                                }

                                newRoute = presence + totalCostUntilNow +
                                           edge.WalkCost;
                                break;
                            }
                            // Walking from a trip candidate to this walk bus. The slack between
                            // this presence and the candidate's arrival plus the walk must reach
                            // the stop-hopping penalty, and the cost adds penalty, walk and slack.
                            // Presence 610, walk 5, arrival 600 and penalty 2 add 12.
                            case true when edge.IsWalk && !potentialParentIsWalkBus:
                            {
                                // bus to a walk
                                var presence = 0d;
                                if (parentEntry.WalkBusPresenceSet)
                                {
                                    presence = parentEntry.WalkBusPresence - edge.WalkCost -
                                               previousNodePotentialEdgeTime.ArrivalTime;
                                    if (presence < graph.CalculationParams.StopHoppingPenalty)
                                    {
                                        continue;
                                    }
                                }

                                newRoute = graph.CalculationParams.StopHoppingPenalty + edge.WalkCost +
                                           totalCostUntilNow + presence;
                                break;
                            }
                            // Walk to walk: when both presences are known the same slack rule
                            // applies between them; an unknown presence counts as no slack.
                            case true when edge.IsWalk && potentialParentIsWalkBus:
                            {
                                // walking to walk
                                var presence = 0d;
                                if (previousNodePotentialParentEntry.WalkBusPresenceSet &&
                                    parentEntry.WalkBusPresenceSet)
                                {
                                    presence = (parentEntry.WalkBusPresence - (
                                        previousNodePotentialParentEntry.WalkBusPresence + edge.WalkCost));
                                    if (presence < graph.CalculationParams.StopHoppingPenalty)
                                    {
                                        continue;
                                    }
                                }

                                newRoute = graph.CalculationParams.StopHoppingPenalty + edge.WalkCost +
                                           totalCostUntilNow + presence;
                                break;
                            }
                            // Riding a trip edge from a trip candidate to this walk bus. With a
                            // presence, the gap of presence minus trip cost minus the candidate's
                            // arrival must reach InVehicleInterchangePenalty × 60. Without one,
                            // the gap from the candidate's arrival to the edge's departure is
                            // checked the same way, but only on a change of trip header. The gap
                            // is added to the cost.
                            case true when !edge.IsWalk && !potentialParentIsWalkBus:
                            {
                                // bus to bus
                                var interchangeTime = 0d;
                                if (parentEntry.WalkBusPresenceSet)
                                {
                                    interchangeTime = parentEntry.WalkBusPresence - edge.TripCost -
                                                      previousNodePotentialEdgeTime.ArrivalTime;
                                    if (interchangeTime < graph.CalculationParams.InVehicleInterchangePenalty * 60)
                                        continue;
                                }
                                else if (edge.TripHeaderId != previousNodePotentialEdgeTime.TripHeaderId)
                                {
                                    interchangeTime = edge.DepartureTimeFromPrevStop -
                                                      previousNodePotentialEdgeTime.ArrivalTime;
                                    if (interchangeTime <
                                        graph.CalculationParams.InVehicleInterchangePenalty * 60)
                                        continue;
                                }
                                newRoute = edge.TripCost + totalCostUntilNow +
                                           interchangeTime;
                                break;
                            }
                            // Trip row to trip candidate. Over a walk, this trip must arrive no
                            // earlier than the candidate's arrival plus walk and penalty, and the
                            // cost adds the gap between the two arrivals. Arrivals 600 and 590
                            // with walk 4 and penalty 3 pass, since 600 ≥ 597, and add 10.
                            case false when !potentialParentIsWalkBus: // tripping to tripping
                            {
                                if (edge.IsWalk)
                                {
                                    var parentArrivalTime = parentCurrentStop.ArrivalTime;
                                    var potentialParentArrivalTime = previousNodePotentialEdgeTime.ArrivalTime;
                                    if (parentArrivalTime < potentialParentArrivalTime + edge.WalkCost + penalty)
                                    {
                                        continue;
                                    }

                                    newRoute = totalCostUntilNow + (parentArrivalTime - potentialParentArrivalTime);
                                }
                                else
                                {
                                    // Over a trip edge, cTime is the wait here from the edge's
                                    // arrival to this trip's departure, or to its arrival when
                                    // this entry is a destination stop. On a change of header, the
                                    // candidate's time from its arrival to the edge's departure
                                    // must cover the interchange penalty and is added. Same
                                    // header: departure 605, edge arrival 600, trip cost 8 and
                                    // cost 20 give 33.
                                    double cTime = parentCurrentStop.DepartureTime - edge.ArrivalTimeToCurrentStop;
                                    if (cTime >= 0 && parentEntry.IsDestStop)
                                        cTime = parentCurrentStop.ArrivalTime - edge.ArrivalTimeToCurrentStop;
                                    double maxStayTime =
                                        edge.DepartureTimeFromPrevStop - previousNodePotentialEdgeTime.ArrivalTime;

                                    var interchangePenalty =
                                        previousNodePotentialEdgeTime.TripHeaderId != edge.TripHeaderId
                                            ? graph.CalculationParams.InVehicleInterchangePenalty
                                            : 0;
                                    if (cTime < penalty || (maxStayTime < interchangePenalty) || edge.TripCost < 0)
                                    {
                                        continue;
                                    }

                                    newRoute = totalCostUntilNow +
                                               (interchangePenalty > 0 ? maxStayTime : 0) + edge.TripCost + cTime;
                                }
                                break;
                            }
                        }

                        // A candidate is updated only when strictly cheaper and when its node is
                        // not already on this state's chain to the destination, since that would
                        // create a loop.
                        if (newRoute >= previousNodePotentialParentEntry.CostToNearestDestination ||
                             IsInParentList(graph, currentNodeTuple, previousNodeId,
                                 availableInterchanges, cancellationToken)) continue;
                        // A walk bus whose presence came from another walk bus (counter above
                        // zero) is not extended further, so chains of walk-bus hops stop there.
                        if (parentEntry.IsWalkBus &&
                            parentEntry.StopHoppingCounter > 0)
                            continue;
                        // These links are what IsInParentList, WalkBusTimeSet and the route
                        // builders follow; ParentAvailableInterchanges records this state's slot
                        // so the chain lands on the right entry.
                        previousNodePotentialParentEntry.CostToNearestDestination = newRoute;
                        previousNodePotentialParentEntry.ParentId = nodeId;
                        previousNodePotentialParentEntry.EntryNo = busId;
                        previousNodePotentialParentEntry.DestinationId = parentEntry.DestinationId;
                        previousNodePotentialParentEntry.EdgeId = edgeId;
                        previousNodePotentialParentEntry.SelectedByWalk = edge.IsWalk;
                        previousNodePotentialParentEntry.AvailableInterchanges = availableInterchanges;
                        previousNodePotentialParentEntry.ParentAvailableInterchanges = busAvailableInterchanges;
                        // The first time a walk-bus candidate is linked from a state with a known
                        // time, its presence is fixed to that time minus the edge cost, rounded.
                        // Departure 600 and a 6.4-minute walk give 594. Later, cheaper links leave
                        // it unchanged.
                        if (previousNodePotentialParentEntry.IsWalkBus &&
                            !previousNodePotentialParentEntry.WalkBusPresenceSet)
                        {
                            if (!parentEntry.IsWalkBus || parentEntry.WalkBusPresenceSet)
                            {
                                var costEl = edge.IsWalk ? edge.WalkCost : edge.TripCost;
                                var parentArrivalTime = parentEntry.IsWalkBus
                                    ? parentEntry.WalkBusPresence
                                    : parentCurrentStop.DepartureTime;

                                previousNodePotentialParentEntry.WalkBusPresence =
                                    Math.Round((parentArrivalTime - costEl));

                                previousNodePotentialParentEntry.WalkBusPresenceSet = true;
                                // The counter grows by one for each walk bus in a run of hops,
                                // which the check above reads.
                                if (parentEntry.IsWalkBus)
                                    previousNodePotentialParentEntry.StopHoppingCounter =
                                        parentEntry.StopHoppingCounter + 1;
                                walkBusPresenceUpdated = true;
                            }
                        }

                        // With no limit the slot is pushed as -1 and read back as 0 when popped.
                        if (!hasInterchangeLimit)
                        {
                            heap.Add(new Tuple<int, int, int>(previousNodeId, previousBusId, -1),
                                newRoute);
                        }
                        else if (availableInterchanges >= 0)
                        {
                            heap.Add(new Tuple<int, int, int>(previousNodeId, previousBusId, availableInterchanges),
                                newRoute);
                        }
                    }

                    // Once a walk bus at the edge's start received a presence, a fresh walk-bus
                    // row is appended while under the MaxWalkBusCount cap. A later arrival at that
                    // stop can then get its own presence time.
                    if (walkBusPresenceUpdated && previousNode.MaxWalkBusCount > previousNode.Bus.Count)
                    {
                        var entries = new PTPathFindingEntry[graph.CalculationParams.BusItemsPerBus];
                        for (int i = 0; i < graph.CalculationParams.BusItemsPerBus; i++)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            entries[i] = new PTPathFindingEntry
                            {
                                IsWalkBus = true,
                                AvailableInterchanges = i
                            };
                        }
                        previousNode.Bus.Add(entries);
                    }
                }

                // Marking the entry settled keeps later states from updating it as a candidate.
                parentEntry.Met = true;
            }
        }

        // Returns the route cost, destination id and the path as a list.
        private static PTResult PtResult(PTDijkstraGraph graph, int originPointId, ICollection<int> originNodeIds, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The origin's best entry at time 0 decides the result. No entry, or a cost over
            // MaxJourneyCost, gives a not-accessible result with IgnoreValue times. Otherwise the
            // cost rounded to two places and the entry's destination id are reported.
            var originNodeId = graph.NodeIdOfOrigin[originPointId];
            var info = MultipleDistanceDijkstraHelper.BestBus(graph, graph.CalculationParams.Network, originNodeId, 0, originNodeIds, false, cancellationToken);
            var busId = info.Item1;
            var busAvailableInterchanges = info.Item2;
            if (busId == -1)
            {
                return new PTResult
                {
                    DestinationId = 0,
                    IsCalculated = true,
                    OriginId = originPointId,
                    TotalJourneyTime = graph.CalculationParams.IgnoreValue,
                    TotalJourneyDistance = graph.CalculationParams.IgnoreValue,
                    JourneyBreakDown = JourneyBreakDown.NotAccessible
                };
            }
            var originEntry = graph.Node[originNodeId].Bus[busId][busAvailableInterchanges];
            if (originEntry.CostToNearestDestination >
                graph.CalculationParams.MaxJourneyCost)
                return new PTResult
                {
                    DestinationId = 0,
                    IsCalculated = true,
                    OriginId = originPointId,
                    TotalJourneyTime = graph.CalculationParams.IgnoreValue,
                    TotalJourneyDistance = graph.CalculationParams.IgnoreValue,
                    JourneyBreakDown = JourneyBreakDown.NotAccessible
                };

            return new PTResult
            {
                DestinationId = originEntry.DestinationId,
                IsCalculated = true,
                OriginId = originPointId,
                TotalJourneyTime = (float) Math.Round(originEntry.CostToNearestDestination, 2),
                TotalJourneyDistance = graph.CalculationParams.IgnoreValue,
                JourneyBreakDown = JourneyBreakDown.WalkTravel
            };
        }

        /// <summary>
        /// Adds the detailed route to an accessible result; SavePath is set only for a non-empty
        /// route, and arrive-by results are turned back to the traveller's direction.
        /// </summary>
        private static PTResult PtResultAndCalculateRoute(PTDijkstraGraph graph, int originPointId, ICollection<int> originNodeIds, CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = PtResult(graph, originPointId, originNodeIds);
            if (result.JourneyBreakDown == JourneyBreakDown.NotAccessible) return result;
            var idd = RouteToDestFromOrigin(graph, originPointId, originNodeIds, true, cancellationToken);
            result.Route = idd.PtRoute;
            result.TotalWalkTime = idd.TotalWalkTime;
            result.SavePath = idd.PtRoute != null && idd.PtRoute.Any();
            return graph.CalculationParams.CalculationDirection != CalculationDirection.Arvdep ? result : ReversePtResult(graph, result, cancellationToken);
        }

        /// <summary>
        /// Scores every pair in LimiteNumberOfDestinationPerEachOrigin. Results for pairs the
        /// helper rules out are written first. Each key point then gets its own search in parallel,
        /// and every point in its value list is looked up as an origin on that search and compared
        /// with a direct walk. Results are then filtered and added under AddToResultLock with
        /// incremental CSV saving. Route reports are built until MaxNumberOfODPairsOnPathReport is
        /// reached, and a cancellation is rethrown at the end.
        /// </summary>
        public static IEnumerable<PTResult> MultiThreadCalc(PTDijkstraGraph graph, IList<PrivoraPoint> origins,
            IList<PrivoraPoint> destinations, ProgressNotifier notifier, bool includeWalkOnlyInPathReport = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            Notifier = notifier;
            HasInternalProgressNotifier = false;
            var ignoreColumns = new List<string> { "TotalJourneyDistance", "IsDirectWalk" };

            #region Calc
            var results = new List<PTResult>();
            // Fills up not accessible results before real calculation starts.
            results.AddRange(MultipleDistanceDijkstraHelper.GetInaccessibleResults<PTResult>(
                origins,
                destinations,
                graph.CalculationParams.ODMatching,
                graph.CalculationParams.MaxODCrowFliesDistance, 
                graph.CalculationParams.IgnoreValue,
                cancellationToken));

            var enhancedOutputIgnoreValue = EnhancedOutput.GetIgnore(graph.CalculationParams.IgnoreValue);
            if (graph.CalculationParams.CalculateEnhancedOutput)
                results.ForeachWithCancellation(r =>
                {
                    r.EnhancedOutput = enhancedOutputIgnoreValue;
                }, cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            CheckAndDirectSaveToCsv(graph.CalculationParams, results, ignoreColumns, true, withCountCheck: false);

            // Inverts NodeIdOfStop so the search can turn a node id back into its stop id; it also
            // maps node -1 to stop 0.
            var stopIdOfNode = graph.NodeIdOfStop.ToDictionary(x => x.Value, x => x.Key);

            var pathReportCnt = 0;
            var pathReportRealCnt = 0;
            var calcRoute = graph.CalculationParams.SaveDijkstra;
            var cnt = 0;
            var total = graph.LimiteNumberOfDestinationPerEachOrigin.Length;
            NotifierMethod(new ProgressNotifierParams(cnt, 7, $"Calculating", 50 + ((50 * cnt) / total), total, 7));
            // Service counts restart here, so they reflect only the routes of this call.
            NumberOfUsagesOfServices = new Dictionary<int, int>();

            var resultLoop = Parallel.ForEach(
                graph.LimiteNumberOfDestinationPerEachOrigin,
                new ParallelOptions { MaxDegreeOfParallelism = graph.CalculationParams.MaxConcurrentProccess },
                (destinationPerOrigin, loopState) =>
                {
                    // Stop keeps new iterations from starting but does not end this one.
                    if (cancellationToken.IsCancellationRequested)
                        loopState.Stop();
                    // The search writes costs, links and walk-bus rows into node entries, and
                    // AddOriginsToGraph appends nodes, so each iteration works on the graph
                    // returned by ShadowCopy rather than on the one passed in.
                    var multiThreadGraph = MultiThreadResetGraph(graph);
                    AddDestinationsToGraph(multiThreadGraph, new List<PrivoraPoint>
                    {
                        destinationPerOrigin.Key
                    }, cancellationToken);
                    // A fresh set per iteration, since PtDijkstra removes stops from it as they
                    // are reached.
                    var stopsNodeSet = new HashSet<int>(multiThreadGraph.DestinationsRelevantOrignsStops[destinationPerOrigin.Key.Id]);

                    try
                    {
                        PtDijkstra(multiThreadGraph, multiThreadGraph.Heap, multiThreadGraph.CalculationParams.MaxJourneyCost,
                            stopsNodeSet, stopIdOfNode, cancellationToken);
                        // Order matters: walk-bus times are filled from the links the search
                        // wrote, and origins are appended last so they attach to the final costs
                        // at their stops.
                        WalkBusTimeSet(multiThreadGraph, cancellationToken);
                        AddOriginsToGraph(multiThreadGraph, destinationPerOrigin.Value.ToList(), cancellationToken: cancellationToken);
                    }
                    catch (OperationCanceledException)
                    {
                        // Stopping ends no work in this iteration; the result loop below still
                        // runs on this copy.
                        loopState.Stop();
                    }

                    var isVeltetro = graph.CalculationParams.CsvResultFormat == CsvResultFormat.Veltetro ||
                                   graph.CalculationParams.CsvResultFormat == CsvResultFormat.Tn;
                    var originNodeIds = new HashSet<int>(
                        multiThreadGraph.NodeIdOfOrigin.Select(n => n.Value).Distinct());
                    for (var j = 0; j < destinationPerOrigin.Value.Count; j++)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            loopState.Stop();

                        // calcRoute is shared by all iterations; once the report count reaches the
                        // maximum, route building is off for every pair handled afterwards.
                        if (calcRoute && pathReportCnt >= multiThreadGraph.CalculationParams.MaxNumberOfODPairsOnPathReport)
                            calcRoute = false;
                        var destinationId = destinationPerOrigin.Value[j].Id;
                        // Each point of the value list is looked up as an origin node of this
                        // copy, so its id is the one PtResult expects.
                        var result = calcRoute
                            ? PtResultAndCalculateRoute(multiThreadGraph, destinationId, originNodeIds, cancellationToken)
                            : PtResult(multiThreadGraph, destinationId, originNodeIds, cancellationToken);
                        if (graph.CalculationParams.CalculateEnhancedOutput)
                            if (result.JourneyBreakDown != JourneyBreakDown.NotAccessible)
                            {
                                // Enhanced output is built from the route without walk detail,
                                // whose walk and wait totals come from UpdateWalkAndWaitTime, and
                                // the same route feeds the service-usage counts.
                                var p = RouteToDestFromOrigin(multiThreadGraph, destinationId, originNodeIds, false, cancellationToken);
                                result.EnhancedOutput = EnhancedOutput.CreateFromODPathItem(p, cancellationToken) ?? new EnhancedOutput(0, 0, 0);
                                CalculateNumberOfUsagesOfServices(p.PtRoute, cancellationToken);
                            }
                            else result.EnhancedOutput = enhancedOutputIgnoreValue;

                        // A result with no destination id, as in the not-accessible case, is given
                        // the key point's id.
                        if (result.DestinationId == 0)
                        {
                            result.DestinationId = destinationPerOrigin.Key.Id;
                        }
                        // This if block calculate and compare walk to destination from origin
                        if (multiThreadGraph.OriginToDestinations.ContainsKey(destinationPerOrigin.Key.Id) && multiThreadGraph.OriginToDestinations[destinationPerOrigin.Key.Id].ContainsKey(destinationId))
                        {
                            var directWalk = (float)multiThreadGraph.OriginToDestinations[destinationPerOrigin.Key.Id][destinationId];
                            // A direct walk wins when it is shorter than the transit journey or
                            // the transit journey is not accessible. The result is then replaced
                            // by a walk-only one, whose route is built only when routes are being
                            // made and walk-only routes are included.
                            if (directWalk < result.TotalJourneyTime || result.JourneyBreakDown == JourneyBreakDown.NotAccessible)
                            {
                                result = new PTResult
                                {
                                    IsDirectWalk = true,
                                    OriginId = destinationPerOrigin.Value[j].Id,
                                    DestinationId = destinationPerOrigin.Key.Id,
                                    JourneyBreakDown = JourneyBreakDown.WalkDirectlyFromOriginToDestination,
                                    TotalJourneyTime = directWalk, // walk
                                    TotalWalkTime = directWalk,
                                    Route = calcRoute & includeWalkOnlyInPathReport
                                        ? PathForDirectWalkToDestination(
                                            isVeltetro ? PointToPointWalktimeHelper.RouteFinder(destinationPerOrigin.Value[j], PointToPointWalktimeHelper.PointToPointType.OriginToDestination, directWalk) : PointToPointWalktimeHelper.RouteFinder(destinationPerOrigin.Value[j], destinationPerOrigin.Key,
                                                PointToPointWalktimeHelper.PointToPointType.OriginToDestination,
                                                multiThreadGraph.CalculationParams, cancellationToken),
                                            cancellationToken)
                                        : new List<PTRouteItem>(),
                                    EnhancedOutput = new EnhancedOutput(0, directWalk, 0)
                                };
                                result.SavePath = result.Route != null && result.Route.Any() && includeWalkOnlyInPathReport;
                            }
                        }

                        // Not-accessible results carry IgnoreValue as their time, so this drops
                        // them when only accessible results are wanted.
                        if (graph.CalculationParams.ReturnAccessibleResultOnly &&
                            result.TotalJourneyTime == graph.CalculationParams.IgnoreValue)
                        {
                            continue;
                        }
                        if (graph.CalculationParams.CalculateEnhancedOutput)
                        {
                            // With enhanced output, the reported walk time is the walk time the
                            // enhanced output measured, replacing the route's total.
                            result.TotalWalkTime = result.EnhancedOutput.TimeSpentOnMode[JourneyType.Walk];
                        }
                        lock (AddToResultLock)
                        {
                            // Both branches count the same way: every accessible result counts
                            // toward the report limit while routes are being built.
                            if (calcRoute && result.JourneyBreakDown != JourneyBreakDown.NotAccessible)
                                if (result.IsDirectWalk && includeWalkOnlyInPathReport)
                                    pathReportCnt++;
                                else pathReportCnt++;

                            if (result.Route != null)
                            {
                                // Routes past the limit are dropped from the result but still
                                // counted.
                                if (pathReportRealCnt > multiThreadGraph.CalculationParams.MaxNumberOfODPairsOnPathReport)
                                {
                                    result.Route = null;
                                    result.SavePath = false;
                                }

                                pathReportRealCnt++;
                            }

                            results.Add(result);
                            CheckAndDirectSaveToCsv(graph.CalculationParams, results, ignoreColumns, false, withCountCheck: true);
                        }
                    }
                    var previousCnt = cnt++;
                    // Progress covers the second half of the bar, 50 + 50 × done / total; with 100
                    // of 200 done it shows 75.
                    NotifierMethod(
                        new ProgressNotifierParams(previousCnt, 7, $"Calculating",
                            50 + ((50 * cnt) / total), total, 7));
                    Memory.ReEvaluateWorkingSet();
                });
            // IsCompleted is false after Stop, and the cancellation is then rethrown; a loop that
            // finished normally falls through to the final save.
            if (!resultLoop.IsCompleted)
                cancellationToken.ThrowIfCancellationRequested();
            CheckAndDirectSaveToCsv(graph.CalculationParams, results, ignoreColumns, false, withCountCheck: false);
            #endregion
            return results;
        }

        private static PTDijkstraGraph MultiThreadResetGraph(PTDijkstraGraph oldGraph)
        {
            return oldGraph.ShadowCopy();
        }
        #endregion
        #region RouteToDestFromOrigin

        /// <summary>
        /// Rebuilds the route for one origin: parent chain to tuples, tuples to items, then either
        /// walk and wait totals without walk detail or inserted walk points.
        /// </summary>
        private static ODPathItem RouteToDestFromOrigin(PTDijkstraGraph graph, int originId, ICollection<int> originNodeIds, bool odPathWidthWalkDetail = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            var srcId = graph.NodeIdOfOrigin[originId];
            var listOfIds = PathToDestFromNodeId(graph, srcId, originNodeIds, cancellationToken);
            var itemList = RouteToPtRouteItemList(graph, listOfIds, cancellationToken);
            if (!odPathWidthWalkDetail) return UpdateWalkAndWaitTime(graph, itemList, cancellationToken);
            return AddWalkPointsToPtRouteItemList(graph, itemList, cancellationToken);
        }
        /// <summary>
        /// Fills walk and wait minutes on each item of a stop-level route and returns their sums;
        /// routes of two items or fewer return default. Walk times come from the stored walk
        /// tables, converted from seconds, and wait is elapsed time minus walk. Stop-to-stop walks
        /// that have a table entry become separate items inserted before the stop they reach.
        /// </summary>
        private static ODPathItem UpdateWalkAndWaitTime(PTDijkstraGraph graph, List<PTRouteItem> routeItemList, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (routeItemList.Count <= 2) return default(ODPathItem);
            double walkSum = 0;
            double waitSum = 0;
            var origin1 = routeItemList[1];
            var origin0 = routeItemList[0];
            var isDrtLink = IsDrtLink(graph, graph.CalculationParams.Network, graph.CalculationParams.Origins,
                routeItemList[0].Point,
                routeItemList[1].Point, routeItemList[1].Cumulativetime);

            var toStopIsDrt = StopIsDrtStop(graph.CalculationParams.Network, routeItemList[1].Point);
            // The first leg's walk is the DRT time when the leg was a DRT link, otherwise the
            // origin-to-stop walk; both tables are indexed by point ids.
            var firstWalk = isDrtLink ? graph.OriginToDRTDropOffPoints[origin0.Point.Id][origin1.Point.Id] : graph.OriginToStops[origin0.Point.Id][origin1.Point.Id];
            firstWalk /= 60;
            // A walk to a DRT stop that is longer than the elapsed time at that stop by more than
            // 0.1 minute is capped at the elapsed time.
            if (!isDrtLink & toStopIsDrt && firstWalk - routeItemList[1].Cumulativetime > 0.1)
                firstWalk = routeItemList[1].Cumulativetime;
            origin0.WalkTime = firstWalk;
            // Wait at the origin is what remains of the elapsed time: stop at 15, origin at 0 and
            // walk 9 leave 6.
            origin0.WaitTime = origin1.Cumulativetime - origin0.Cumulativetime - origin0.WalkTime;
            walkSum += origin0.WalkTime;
            waitSum += origin0.WaitTime;
            var items = new Dictionary<int, PTRouteItem>();
            for (int i = 1; i < routeItemList.Count - 1; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                PTRouteItem item = routeItemList[i];
                var preItem = routeItemList[i - 1];
                item.Row = i + 1;
                if (item.JourneyType == JourneyType.Walk &&
                    i != 1) //No guarantee for walk in first & after end of route being fixed
                {
                    if (preItem.JourneyType != JourneyType.Walk && preItem.NextStopId == item.Point.Id)
                    {
                        // in Dijkstra it walked to a stop and from that stop departed with current, so just assign it to current
                        item.JourneyType = preItem.JourneyType;
                        item.StopArrivalTime =
                            item.StopDepartureTime =
                                preItem.NextStopArrivalTime;
                        item.TripHeaderId = preItem.TripHeaderId;
                    }
                    else
                    {
                        // Otherwise a stop-to-stop walk with a table entry becomes a new walk item
                        // inserted before this one, with wait equal to the elapsed gap minus the
                        // walk; without an entry the whole gap counts as walk.
                        if (graph.StopsToStops.ContainsKey(preItem.Point.Id) &&
                            graph.StopsToStops[preItem.Point.Id].ContainsKey(item.Point.Id))
                        {
                            var walk = graph.StopsToStops[preItem.Point.Id][item.Point.Id];
                            walk /= 60;
                            var newItem = new PTRouteItem
                            {
                                JourneyType = JourneyType.Walk,
                                Point = routeItemList[i].Point,
                                TripHeaderId = -1,
                                StopId = routeItemList[i].StopId,
                                StopName = routeItemList[i].StopName,
                                WalkTime = walk,
                                WaitTime = item.Cumulativetime - preItem.Cumulativetime - walk,
                                Cumulativetime = preItem.Cumulativetime + walk
                            };
                            items.Add(i, newItem);
                        }
                        else {
                            item.WalkTime = item.Cumulativetime - preItem.Cumulativetime;
                        }
                    }
                }

                // Between two vehicle items on different trip headers the whole elapsed gap counts
                // as waiting.
                if (item.TripHeaderId != preItem.TripHeaderId && item.JourneyType != JourneyType.Walk && preItem.JourneyType != JourneyType.Walk)
                {
                    item.WaitTime = item.Cumulativetime - preItem.Cumulativetime;
                }
                // The mode is then recomputed from the trip header's vehicle type, so a walk item
                // given a header above takes that vehicle's mode, and items without a known header
                // become walks.
                item.JourneyType = item.TripHeaderId != -1 &&
                                   graph.CalculationParams.PtNetworkMetaData.TripHeaderToVt
                                       .ContainsKey(item.TripHeaderId)
                    ? ToJourneyType(graph.CalculationParams.PtNetworkMetaData.TripHeaderToVt[item.TripHeaderId])
                    : JourneyType.Walk;

                walkSum += item.WalkTime;
                waitSum += item.WaitTime;
            }
            var originLastBeforeDestination = routeItemList[routeItemList.Count - 2];
            var stopLastBeforeDestination = routeItemList[routeItemList.Count - 1];
            // The last leg's walk is read from DestinationsToStops by destination point id and
            // last stop id.
            var end = graph.DestinationsToStops[stopLastBeforeDestination.Point.Id][originLastBeforeDestination.Point.Id];
            stopLastBeforeDestination.WalkTime = end / 60;
            stopLastBeforeDestination.WaitTime = stopLastBeforeDestination.Cumulativetime -
                                                 originLastBeforeDestination.Cumulativetime - stopLastBeforeDestination.WalkTime;
            walkSum += stopLastBeforeDestination.WalkTime;
            waitSum += stopLastBeforeDestination.WaitTime;
            var k = 0;
            // Keys were added in rising order, and k shifts each insert past those already made,
            // so inserts for 3 and 5 land at 3 and 6.
            foreach (var i in items.Keys)
            {
                var preItem = items[i];
                routeItemList.Insert(i + k, preItem);
                walkSum += preItem.WalkTime;
                waitSum += preItem.WaitTime;
                k++;
            }
            return new ODPathItem(routeItemList, walkSum, waitSum);
        }
        #endregion
    }
}
