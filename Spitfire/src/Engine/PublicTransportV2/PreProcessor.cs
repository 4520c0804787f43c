/*
 * Turns calculation parameters into the routing context for the public transport search. It builds
 * the stop and trip handlers and computes walk times between stops and from origin and destination
 * points to nearby stops. Each origin and destination point then gets a dummy stop with a negative
 * id. AugmentWalkTimes stores the walk-time table, the dummy id ranges and the dummy-to-point
 * translators in AugmentedStops. GenerateRoutingContext returns that AugmentedStops, and the
 * OD-list methods need it to turn point ids into dummy stop ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Core.Extensions;
using PointMap.Geometry;
using Spitfire.Contract;
using Spitfire.Contract.Model.ShortestPathFinder;
using Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2;
using Spitfire.Engine.PublicTransportV2.ParrallelProcessing;

namespace Spitfire.Engine.PublicTransportV2
{
    internal class PreProcessor
    {
        private PTCalculationParams cp;
        private readonly RaptorProgressEventHandler _raptorProgressNotifier;
        private TimeDirection timeDirection;

        /// <summary>
        /// A null notifier is allowed; progress is then not reported, because every call on it uses
        /// the null-conditional invoke.
        /// </summary>
        internal PreProcessor(PTCalculationParams cp, TimeDirection timeDirection, RaptorProgressEventHandler notifier = null)
        {
            this.cp = cp;
            this.timeDirection = timeDirection;
            _raptorProgressNotifier = notifier;
        }

        /// <summary>
        /// Builds the stop handler with one dummy stop per origin and destination and fills the
        /// walk-time table. Direct origin-to-destination walks are merged last, so they become
        /// links between the two dummy stops.
        /// </summary>
        private (StopsHandler, AugmentedStops) ConvertCalculationParamsToStops(bool saveGraph, System.Threading.CancellationToken cancellationToken)
        {
            StopsHandler stopsHandler = new StopsHandler(cp.Network.Stops);

            Contract.Model.ShortestPathFinder.PublicTransportV2.WalktimeCalculator walktimeCalculator = InitializeWalkTimeCalculator();

            Dictionary<int, Dictionary<int, float>> walktimes = new Dictionary<int, Dictionary<int, float>>();
            PointsToStopsWalkTimes walktimesToLocations = default;
            // Direct walk is computed for every accessibility type before the switch. The merge
            // loop below reads it keyed first by origin point id, then by destination point id.
            var directWalkWalktimes = walktimeCalculator.CalculateDirectWalk(cp, saveGraph, cancellationToken);

            // For an accessibility type not listed here, walktimes stays empty and
            // walktimesToLocations keeps its default.
            switch (cp.AccessibilityType)
            {
                case AccessibilityType.Walking:
                case AccessibilityType.PublicTransport:

                    // Calculate walk time between different stops and sites
                    walktimes = walktimeCalculator.CalculateCrowFlyBetweenStops(cp.Network.Stops, cancellationToken);
                    walktimesToLocations = walktimeCalculator.CalculatePointsToStopsCrowFly(cp.Network.Stops,
                        cp.Origins, cp.Destinations, cancellationToken);

                    break;

                // Here access from points to stops always uses the road network, limited by
                // MaxNumberOfFirstStops. Stop-to-stop interchange uses roads only when
                // UseRoadNetworkForInternalInterchange is set.
                case AccessibilityType.AccessibilityMOT:

                    // Calculate walk time between different stops and sites
                    walktimes = cp.UseRoadNetworkForInternalInterchange
                        ? walktimeCalculator.CalculateWalkTimeOnRoad(cp.Features, cp.Network.Stops, saveGraph, cp.NormalizeRoads,
                            cancellationToken)
                        : walktimeCalculator.CalculateCrowFlyBetweenStops(cp.Network.Stops, cancellationToken);
                    walktimesToLocations = walktimeCalculator.CalculatePointsToStopsOnRoad(cp.Features, cp.Network.Stops, cp.Origins,
                        cp.Destinations, saveGraph, cp.NormalizeRoads, cp.MaxNumberOfFirstStops, cancellationToken);

                    break;
            }

            // Adds the dummy ids to walktimes in place and returns the ranges and translators used
            // below.
            AugmentedStops augmentedStops = AugmentWalkTimes(walktimesToLocations, ref walktimes, cancellationToken);

            // Coordinates are keyed by point id, so a repeated id keeps the coordinates of the
            // last such point.
            var origins = new Dictionary<int, (double X, double Y)>();
            foreach (PrivoraPoint point in cp.Origins)
            {
                origins[point.Id] = (point.XCoord, point.YCoord);
            }

            // Dummy ids must exist as Stop objects so the router can read their coordinates.
            AddDummyStops(origins, augmentedStops.OriginIDRange.Item1, augmentedStops.OriginIDRange.Item2, ref stopsHandler, augmentedStops.OriginToStopsTranslator);

            var destinations = new Dictionary<int, (double X, double Y)>();
            foreach (PrivoraPoint point in cp.Destinations)
            {
                destinations[point.Id] = (point.XCoord, point.YCoord);
            }

            AddDummyStops(destinations, augmentedStops.TargetIDRange.Item1, augmentedStops.TargetIDRange.Item2, ref stopsHandler, augmentedStops.DestinationsToStopsTranslator);

            // destinationIdToStopId is built from OriginToStopsTranslator, so it maps an origin
            // point id to its dummy id. originIdToStopId maps a destination point id to its dummy
            // id.
            var destinationIdToStopId = augmentedStops.OriginToStopsTranslator.ToDictionary(i => i.Value, i => i.Key);
            var originIdToStopId = augmentedStops.DestinationsToStopsTranslator.ToDictionary(i => i.Value, i => i.Key);

            //Merge direct Walk
            foreach (var first in directWalkWalktimes.Keys)
            {
                foreach (var second in directWalkWalktimes[first].Keys)
                {
                    // Each direct-walk point must have a dummy id, meaning it appeared in the
                    // point-to-stop results; otherwise this lookup throws KeyNotFoundException.
                    var stop1 = destinationIdToStopId[first];
                    var stop2 = originIdToStopId[second];

                    // The time is written in both directions, creating the inner dictionary when a
                    // dummy id has none yet. It overwrites any time already stored for that pair.
                    if (walktimes.ContainsKey(stop1)) { walktimes[stop1][stop2] = directWalkWalktimes[first][second]; }
                    else { walktimes[stop1] = new Dictionary<int, float>(); walktimes[stop1][stop2] = directWalkWalktimes[first][second]; }

                    if (walktimes.ContainsKey(stop2)) { walktimes[stop2][stop1] = directWalkWalktimes[first][second]; }
                    else { walktimes[stop2] = new Dictionary<int, float>(); walktimes[stop2][stop1] = directWalkWalktimes[first][second]; }
                }
            }

            return (stopsHandler, augmentedStops);
        }

        /// <summary>
        /// Adds one Stop per dummy id from start down to end inclusive, so start -1 and end -3 add
        /// -1, -2 and -3. Each dummy id is translated to its point id to fetch coordinates, so both
        /// dictionaries must cover the whole range.
        /// </summary>
        private void AddDummyStops(Dictionary<int, (double X, double Y)> XandYCoords, int start, int end, ref StopsHandler stopsHandler, Dictionary<int, int> translator)
        {
            for (var i = start; i >= end; i--)
            {
                var stopId = translator[i];
                var (x, y) = XandYCoords[stopId];
                var stop = new Stop
                {
                    StopId = i,
                    XCoord = x,
                    YCoord = y
                };
                stopsHandler.AddStop(i, stop);
            }
        }

        /// <summary>
        /// Reports the walk-time stage at progress 0 before creating the calculator from the speed
        /// and connection-distance limits in cp.
        /// </summary>
        private Contract.Model.ShortestPathFinder.PublicTransportV2.WalktimeCalculator InitializeWalkTimeCalculator()
        {
            _raptorProgressNotifier?.Invoke(new RaptorProgressEventArgs(RaptorStagesEnum.WalkTimeCalculation, 0));

            return new Contract.Model.ShortestPathFinder.PublicTransportV2.WalktimeCalculator(
                cp.WalkSpeed,
                cp.WalkVarianceWhenNotOnNetwork,
                cp.MaxExternalConnectionDistance,
                cp.MaxInternalConnectionDistance,
                cp.MaxConnectionDistanceToFirstStopInPTRoadWhenWeAreInRoad,
                _raptorProgressNotifier);
        }

        /// <summary>
        /// Numbers origin points from -1 downward, then carries on counting down for destination
        /// points, and writes each point-to-stop time in both directions. Example: 2 origins and 3
        /// destinations give origins -1 and -2 and destinations -3, -4 and -5. originIDRange ends
        /// as -3 and targetIDRange as -6, so (-3, -5) and (-1, -2) are passed, both inclusive and
        /// read from high to low.
        /// </summary>
        private AugmentedStops AugmentWalkTimes(PointsToStopsWalkTimes pointWalkTimes, ref Dictionary<int, Dictionary<int, float>> stopWalkTimes, System.Threading.CancellationToken cancellationToken)
        {
            var originStopsCount = pointWalkTimes.FromStops.Keys.Count();
            var destinationStopsCount = pointWalkTimes.ToStops.Keys.Count();
            var count = 0;
            var id = -1;
            var originIdStopTranslator = new Dictionary<int, int>();

            foreach (int origin in pointWalkTimes.FromStops.Keys.WithCancellation(cancellationToken))
            {
                count++;
                originIdStopTranslator[id] = origin;
                // The inner dictionary is created fresh for every dummy id.
                stopWalkTimes[id] = new Dictionary<int, float>();
                foreach (int stop in pointWalkTimes.FromStops[origin].Keys.WithCancellation(cancellationToken))
                {
                    // stopWalkTimes must already hold an entry for every stop reached from a
                    // point, or this indexer throws KeyNotFoundException.
                    stopWalkTimes[stop][id] = (float)pointWalkTimes.FromStops[origin][stop];
                    stopWalkTimes[id][stop] = (float)pointWalkTimes.FromStops[origin][stop];
                }
                id--;
            }

            // id is now one below the last origin dummy, so it is also the first destination dummy
            // id.
            var originIDRange = id;
            var destinationIdStopTranslator = new Dictionary<int, int>();

            foreach (int destination in pointWalkTimes.ToStops.Keys.WithCancellation(cancellationToken))
            {
                count++;
                destinationIdStopTranslator[id] = destination;
                stopWalkTimes[id] = new Dictionary<int, float>();
                foreach (int stop in pointWalkTimes.ToStops[destination].Keys.WithCancellation(cancellationToken))
                {
                    stopWalkTimes[id][stop] = (float)pointWalkTimes.ToStops[destination][stop];
                    stopWalkTimes[stop][id] = (float)pointWalkTimes.ToStops[destination][stop];
                }
                id--;
            }

            var targetIDRange = id;
            // The first range and translator describe destinations, and the second pair describes
            // origins.
            var augmentedStops = new AugmentedStops(stopWalkTimes,
                (originIDRange, targetIDRange + 1),
                (-1, originIDRange + 1),
                destinationIdStopTranslator,
                originIdStopTranslator);
            return augmentedStops;
        }

        /// <summary>
        /// Wraps the trip handler for the chosen time direction, the stop handler and the augmented
        /// walk times in a SharedContext.
        /// </summary>
        internal (SharedContext, AugmentedStops) GenerateRoutingContext(bool saveGraph, System.Threading.CancellationToken cancellationToken = default)
        {
            TripsHandler tripsHandler = new TripsHandler(cp.Network.TripHeaders, cp.Network.TripTimes, timeDirection, _raptorProgressNotifier);

            (StopsHandler stopsHandler, AugmentedStops augmentedStops) = ConvertCalculationParamsToStops(saveGraph, cancellationToken);

            var sharedContext = new SharedContext(stopsHandler, tripsHandler, augmentedStops.AugmentedWalkTimes);
            return (sharedContext, augmentedStops);
        }

        /// <summary>
        /// Walks each inclusive range from its higher id down, so origins come out as -1, -2 and so
        /// on. stops must contain every id in both ranges.
        /// </summary>
        internal (List<Stop>, List<Stop>) GenerateODLists(AugmentedStops ranges, StopsHandler stops, System.Threading.CancellationToken cancellationToken = default)
        {
            var originsStop = new List<Stop>();
            for (int i = ranges.OriginIDRange.Item1; i >= ranges.OriginIDRange.Item2; i--)
            {
                cancellationToken.ThrowIfCancellationRequested();
                originsStop.Add(stops[i]);
            }

            var destinationsStop = new List<Stop>();
            for (int i = ranges.TargetIDRange.Item1; i >= ranges.TargetIDRange.Item2; i--)
            {
                cancellationToken.ThrowIfCancellationRequested();
                destinationsStop.Add(stops[i]);
            }

            return (originsStop, destinationsStop);
        }

        /// <summary>
        /// matcher is read as destination point id to matched origin point ids. It is inverted, and
        /// both sides are translated, giving dummy origin id to a set of dummy destination ids.
        /// </summary>
        internal Dictionary<int, HashSet<int>> GenerateODMatchedLists(AugmentedStops translator, StopsHandler stops, Dictionary<int, HashSet<int>> matcher, System.Threading.CancellationToken cancellationToken = default)
        {
            var originIdStopTranslator = translator.OriginToStopsTranslator.ToDictionary(x => x.Value, x => x.Key);
            var destinationIdStopTranslator = translator.DestinationsToStopsTranslator.ToDictionary(x => x.Value, x => x.Key);

            // Reassigning the parameter leaves the caller's dictionary untouched, because
            // RevertMatch builds a new one.
            matcher = RevertMatch(matcher);

            Dictionary<int, HashSet<int>> res = new Dictionary<int, HashSet<int>>();

            foreach (int origin in matcher.Keys.WithCancellation(cancellationToken))
            {
                var originStop = originIdStopTranslator[origin];
                var destinationStops = matcher[origin].Select(target => destinationIdStopTranslator[target]).ToHashSet();
                res.Add(originStop, destinationStops);
            }

            return res;
        }

        /// <summary>
        /// Keeps matcher's direction, giving dummy destination id to a set of dummy origin ids.
        /// </summary>
        internal Dictionary<int, HashSet<int>> GenerateODMatchedBackwardLists(AugmentedStops translator, StopsHandler stops, Dictionary<int, HashSet<int>> matcher, System.Threading.CancellationToken cancellationToken = default)
        {
            var originIdStopTranslator = translator.OriginToStopsTranslator.ToDictionary(x => x.Value, x => x.Key);
            var destinationIdStopTranslator = translator.DestinationsToStopsTranslator.ToDictionary(x => x.Value, x => x.Key);

            Dictionary<int, HashSet<int>> res = new Dictionary<int, HashSet<int>>();

            foreach (int target in matcher.Keys.WithCancellation(cancellationToken))
            {
                int destinationStop = destinationIdStopTranslator[target];
                HashSet<int> originStops = matcher[target].Select(origin => originIdStopTranslator[origin]).ToHashSet();
                res.Add(destinationStop, originStops);
            }

            return res;
        }

        /// <summary>
        /// Inverts a one-to-many map: {1: {10, 11}, 2: {10}} becomes {10: {1, 2}, 11: {1}}, and
        /// keys with empty sets drop out.
        /// </summary>
        private Dictionary<int, HashSet<int>> RevertMatch(Dictionary<int, HashSet<int>> matcher)
        {
            Dictionary<int, HashSet<int>> res = new Dictionary<int, HashSet<int>>();
            foreach (var origin in matcher.Keys)
            {
                foreach (var destination in matcher[origin])
                {
                    if (!res.TryGetValue(destination, out HashSet<int> x))
                    {
                        x = new HashSet<int>();
                        res.Add(destination, x);
                    }

                    x.Add(origin);
                }
            }
            return res;
        }
    }
}
