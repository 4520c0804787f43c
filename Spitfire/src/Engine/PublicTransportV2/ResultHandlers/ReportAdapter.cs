/*
 * Converts the per-query RaptorResult objects into one RaptorOutput keyed by the mapped (origin,
 * destination) ids. Depart-at reports read results keyed by origin from forward searches, and
 * arrive-by reports read results keyed by destination from backward searches. For every allowed
 * pair, GetOdPathItem extracts the journey and can add wait, interchange and per-mode statistics.
 * It also builds numbered route rows, up to a report-wide cap. Transit legs become one row per
 * visited stop. Walk legs become either two rows or, under flexible accessibility, the point
 * sequence from PointToPointWalktimeHelper, converted from seconds to minutes. Progress is
 * reported through the optional handler after each pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privora.IO.Core.Extensions;
using PointMap.Geometry;
using Spitfire.Contract;
using Spitfire.Contract.Model.Raptor;
using Spitfire.Contract.Model.ShortestPathFinder;
using Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2;
using Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2.ResultHandlers;
using Stop = Privora.IO.Contract.CIF.Lite.Stop;

namespace Spitfire.Engine.PublicTransportV2.ResultHandlers
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class ReportAdapter
    {
        /// <summary>
        /// One result per query stop: origins for depart-at and destinations for arrive-by,
        /// matching how the two Generate methods index it.
        /// </summary>
        private readonly Dictionary<int, RaptorResult> _results;
        private readonly StopsHandler _stops;
        private readonly TripsHandler _trips;
        /// <summary>
        /// These map internal stop ids to the ids written into the output. Legs use negative stop
        /// ids for origin or destination points, and ToPoint resolves those ids through these
        /// dictionaries.
        /// </summary>
        private readonly Dictionary<int, int> _originMappings;
        private readonly Dictionary<int, int> _destinationMappings;
        private readonly PTCalculationParams _cp;
        private readonly RaptorProgressEventHandler _progressHandler;
        private const float _floatingPointPrecisionError = 1.0f;
        /// <summary>
        /// Walk times returned by the route finder are divided by this value, converting seconds to
        /// minutes.
        /// </summary>
        private const float MinuteToSec = 60;

        internal ReportAdapter(Dictionary<int, RaptorResult> results, StopsHandler stops, Dictionary<int, int> originMappings,
            Dictionary<int, int> destinationMappings, TripsHandler trips,
            PTCalculationParams cp, RaptorProgressEventHandler _progressHandler)
        {
            _results = results;
            _stops = stops;
            _originMappings = originMappings;
            _destinationMappings = destinationMappings;
            _trips = trips;
            _cp = cp;
            this._progressHandler = _progressHandler;
        }

        /// <summary>
        /// The progress total is destinations times origin results. For example, 4 destinations and
        /// 5 results give 20, so each pair processed adds 5 percent.
        /// </summary>
        internal RaptorOutput GenerateDepartAtReport(bool savePath, IReadOnlyDictionary<int, Dictionary<int, float>> walkingTimes,
            IReadOnlyDictionary<int, HashSet<int>> odMatched, CancellationToken cancellationToken = default)
        {
            var output = new RaptorOutput();
            var nOdPath = 0;
            var maxProgressLoop = _destinationMappings.Keys.Count * _results.Keys.Count;
            var loopProgress = 0;

            foreach (var origin in _results.Keys.WithCancellation(cancellationToken))
            {
                var raptorResult = _results[origin];
                HashSet<int> matchedDestinations = null;
                // A null odMatched allows every pair. Otherwise an origin missing from it is
                // skipped entirely, and a listed origin keeps only its listed destinations.
                if (odMatched == null || odMatched.TryGetValue(origin, out matchedDestinations))
                    foreach (var destination in _destinationMappings.Keys.Where(x => matchedDestinations == null || matchedDestinations.Contains(x)).WithCancellation(cancellationToken))
                    {
                        // The output is keyed by mapped ids, while the result lookups use the
                        // internal ids.
                        var mOrigin = _originMappings[origin];
                        var mDest = _destinationMappings[destination];
                        var pathItem = GetOdPathItem(savePath, walkingTimes, raptorResult, TimeDirection.Forward, origin,
                            destination, ref nOdPath, cancellationToken);

                        pathItem.OriginId = mOrigin;
                        pathItem.DestinationId = mDest;
                        output.Results.Add((mOrigin, mDest), pathItem);
                        if (_cp.CalculateEnhancedOutput)
                            output.NumberOfServiceUsages.UpdateServiceUsage(pathItem);

                        loopProgress++;
                        _progressHandler?.Invoke(new RaptorProgressEventArgs(RaptorStagesEnum.Journey, loopProgress * 100F / maxProgressLoop));
                    }
            }

            return output;
        }


        /// <summary>
        /// This mirrors the depart-at report. The outer loop runs over destinations with
        /// backward-search results, and the progress total is origins times destination results.
        /// </summary>
        internal RaptorOutput GenerateArriveByReport(bool savePath, IReadOnlyDictionary<int, Dictionary<int, float>> walkingTimes,
            IReadOnlyDictionary<int, HashSet<int>> odMatched, CancellationToken cancellationToken = default)
        {
            var output = new RaptorOutput();
            var nOdPath = 0;
            var maxProgressLoop = _originMappings.Keys.Count * _results.Keys.Count;
            var loopProgress = 0;
            foreach (var destination in _results.Keys.WithCancellation(cancellationToken))
            {
                HashSet<int> matchedOrigins = null;
                if (odMatched == null || odMatched.TryGetValue(destination, out matchedOrigins))
                {
                    var raptorResult = _results[destination];

                    foreach (var origin in _originMappings.Keys.Where(x => matchedOrigins == null || matchedOrigins.Contains(x)).WithCancellation(cancellationToken))
                    {
                        var mOrigin = _originMappings[origin];
                        var mDest = _destinationMappings[destination];
                        var pathItem = GetOdPathItem(savePath, walkingTimes, raptorResult, TimeDirection.Backward, origin,
                            destination, ref nOdPath, cancellationToken);

                        pathItem.OriginId = mOrigin;
                        pathItem.DestinationId = mDest;
                        output.Results.Add((mOrigin, mDest), pathItem);
                        if (_cp.CalculateEnhancedOutput)
                            output.NumberOfServiceUsages.UpdateServiceUsage(pathItem);

                        loopProgress++;
                        _progressHandler?.Invoke(new RaptorProgressEventArgs(RaptorStagesEnum.Journey, loopProgress * 100F / maxProgressLoop));
                    }
                }
            }

            return output;
        }

        private ExtendedODPathItem GetOdPathItem(bool savePath, IReadOnlyDictionary<int, Dictionary<int, float>> walkingTimes,
            RaptorResult result, TimeDirection timeDirection, int originId, int destinationId, ref int nOdPath, CancellationToken cancellationToken = default)
        {
            // _cp.IgnoreValue is passed as the filler for values that cannot be computed.
            var pathItem = result.GetOdPath(originId, destinationId, _cp.IgnoreValue, timeDirection);
            // The extra work runs only for pairs with a journey, and only when statistics or paths
            // are wanted; both flags are evaluated either way.
            if (pathItem.BreakDown != JourneyBreakDown.NoJourney && (_cp.CalculateEnhancedOutput | savePath))
            {
                if (_cp.CalculateEnhancedOutput)
                    (pathItem.TotalWaitTime, pathItem.NumberOfInterchanges, pathItem.TimeOnEachMode) =
                        GetEnhancedOutputData(pathItem.JourneyLegs, pathItem.BreakDown);

                // nOdPath is passed by ref from the Generate method, so
                // MaxNumberOfODPairsOnPathReport caps the whole report, not one origin. Only pairs
                // that actually receive route rows increase it, and walk-only pairs qualify only
                // when IncludeWalkOnlyInPathReport is set.
                if (savePath && (nOdPath < _cp.MaxNumberOfODPairsOnPathReport))
                    if (pathItem.BreakDown == JourneyBreakDown.Journey ||
                        (pathItem.BreakDown == JourneyBreakDown.WalkOnly && _cp.IncludeWalkOnlyInPathReport))
                    {
                        pathItem.PtRoute = GetPathReportData(pathItem.JourneyLegs, cancellationToken);
                        nOdPath++;
                    }
            }
            return pathItem;
        }

        // ReSharper disable once UnusedMember.Local
        private JourneyBreakDown GetJourneyBreakDown(IReadOnlyDictionary<int, Dictionary<int, float>> walkingTimes,
            float bestArrivalTime, float totalJourneyTime, int originId, int destinationId)
        {
            if (float.IsPositiveInfinity(bestArrivalTime) || float.IsNegativeInfinity(bestArrivalTime))
                return JourneyBreakDown.NoJourney;

            if (walkingTimes.ContainsKey(originId))
                if (walkingTimes[originId].ContainsKey(destinationId))
                {
                    var walktime = walkingTimes[originId][destinationId];
                    if (Math.Abs(totalJourneyTime - walktime) < _floatingPointPrecisionError)
                        return JourneyBreakDown.WalkOnly;
                }

            return JourneyBreakDown.Journey;
        }

        /// <summary>
        /// An empty path yields IgnoreValue for both the wait and the interchange count, and an
        /// empty mode map. NaN waits count as zero. Durations are rounded to 2 decimals before
        /// PathStatistics accumulates them.
        /// </summary>
        private (float totalWaitTime, int nInterchanges, Dictionary<JourneyType, float> timeByMode) GetEnhancedOutputData(
            IReadOnlyCollection<JourneyLeg> path, JourneyBreakDown journeyBreakDown)
        {
            if (path.Count == 0)
                return (_cp.IgnoreValue, _cp.IgnoreValue, new Dictionary<JourneyType, float>());
            var pathStatistics = new PathStatistics();
            var totalWaitTime = 0.0f;
            foreach (var leg in path)
            {
                var waitingTime = float.IsNaN(leg.WaitingTime) ? 0 : leg.WaitingTime;
                totalWaitTime += waitingTime;
                pathStatistics.AddItinerary(leg.TransportationMode, (float)Math.Round(leg.Duration, 2));
            }

            var modesUsed = pathStatistics.EndJourney();
            // Interchanges are non-walk legs minus one. For example, walk, bus, walk, train, walk
            // has 2 transit legs, giving 1 interchange. Walk-only is forced to 0 rather than -1.
            var nInterchange = journeyBreakDown == JourneyBreakDown.WalkOnly
                ? 0
                : path.Count(x => x.TransportationMode != JourneyType.Walk) - 1;

            return ((float)Math.Round(totalWaitTime, 2), nInterchange, modesUsed);
        }

        /// <summary>
        /// Each leg's wait is added before its rows are built and its duration after. For example,
        /// leg 1 with wait 0 and duration 5, then leg 2 with wait 3, puts leg 2's rows at
        /// cumulative time 8. Rows are numbered from 1 across all legs once every leg is added.
        /// </summary>
        private List<PTRouteItem> GetPathReportData(IReadOnlyCollection<JourneyLeg> path, CancellationToken cancellationToken)
        {
            var result = new List<PTRouteItem>();
            if (path.Count == 0) return result;
            var cumulativeTime = 0.0f;
            foreach (var leg in path.WithCancellation(cancellationToken))
            {
                var waitingTime = float.IsNaN(leg.WaitingTime) ? 0 : leg.WaitingTime;
                cumulativeTime = cumulativeTime + waitingTime;
                result.AddRange(LegSequence(cumulativeTime, leg));
                cumulativeTime = cumulativeTime + leg.Duration;
            }

            var row = 0;
            foreach (var route in result)
                route.Row = ++row;
            return result;
        }

        /// <summary>
        /// A leg with a TripHeaderID is a transit leg. Other legs are walks, which are expanded
        /// into route points only under Flexible accessibility and otherwise produce a from row and
        /// a to row. In those rows, a negative stop id is shown as Origin or Destination with an
        /// empty code, and the leg's wait sits on the to row.
        /// </summary>
        private List<PTRouteItem> LegSequence(float cumulativeTime, JourneyLeg leg)
        {
            if (leg.TripHeaderID.HasValue) return GetTripNodes(cumulativeTime, leg);
            return _cp.AccessibilityType == AccessibilityType.Flexible ? GetWalkNodes(cumulativeTime, leg) : new List<PTRouteItem>
            {
                new PTRouteItem
                {
                    StopName = leg.FromStop < 0 ? "Origin" : _stops[leg.FromStop].Name,
                    Point = ToPoint(leg.FromStop),
                    WalkTime = leg.Duration,
                    JourneyType = JourneyType.Walk,
                    StopArrivalTime = TimeUtils.Round(leg.Stop1ArrivalTime),
                    Cumulativetime = Math.Round(cumulativeTime, 2),
                    StopId = leg.FromStop < 0 ? string.Empty : _stops[leg.FromStop].Code
                },
                new PTRouteItem
                {
                    StopName = leg.ToStop < 0 ? "Destination" : _stops[leg.ToStop].Name,
                    Point = ToPoint(leg.ToStop),
                    JourneyType = JourneyType.Walk,
                    StopArrivalTime = TimeUtils.Round(leg.Stop2ArrivalTime),
                    Cumulativetime = Math.Round(cumulativeTime + leg.Duration, 2),
                    StopId = leg.ToStop < 0 ? string.Empty : _stops[leg.ToStop].Code,
                    WaitTime = leg.WaitingTime,
                    Description = leg.WaitingTime == 0 ? string.Empty : $"Waiting {leg.WaitingTime:F2}"
                }
            };
        }

        /// <summary>
        /// The first stop row carries the leg's wait. Each later row adds the absolute minute gap
        /// between consecutive arrival times to the cumulative time.
        /// </summary>
        private List<PTRouteItem> GetTripNodes(float cumulativeTime, JourneyLeg leg)
        {
            var result = new List<PTRouteItem>();
            // making the iterating as TripTimes is currently needed as it relies on some information that is only stored there.
            var tripTimes = _trips.SubTrip(leg);
            // -1 marks that no stop of this leg has been emitted yet.
            var lastArrivalTime = -1;
            foreach (var tripTime in tripTimes)
            {
                var routeItem = new PTRouteItem
                {
                    StopId = _stops[tripTime.StopId].Code,
                    StopArrivalTime = tripTime.ArrivalTime,
                    TripHeaderId = tripTime.TripHeaderId,
                    StopName = _stops[tripTime.StopId].Name,
                    Point = ToPoint(tripTime.StopId),
                    JourneyType = leg.TransportationMode,
                    NextStopArrivalTime = tripTime.NextStopArrivalTime,
                    StopDepartureTime = tripTime.DepartureTime,
                    InterStopTime = TimeUtils.DifferenceInMinutes(tripTime.NextStopArrivalTime, tripTime.DepartureTime)
                };
                if (lastArrivalTime != -1)
                {
                    var diff = TimeUtils.AbsDifferenceInMinutes(lastArrivalTime, tripTime.ArrivalTime);
                    cumulativeTime = cumulativeTime + diff;
                }
                else
                {
                    routeItem.WaitTime = leg.WaitingTime;
                    routeItem.Description = leg.WaitingTime == 0 ? string.Empty : $"Waiting {leg.WaitingTime:F2}";
                }

                routeItem.Cumulativetime = Math.Round(cumulativeTime, 2);
                lastArrivalTime = tripTime.ArrivalTime;
                result.Add(routeItem);
            }

            // The final stop of the sub-trip has no next stop within this leg, so its inter-stop
            // time is cleared.
            result.Last().InterStopTime = 0;
            return result;
        }

        /// <summary>
        /// The route-finder mode depends on which ends are origin or destination points. For a
        /// point-to-stop walk, the finder is called with the destination first and its list is kept
        /// as returned. In the other three cases it is called origin first and the list is reversed
        /// through Reverse.
        /// </summary>
        private List<PTRouteItem> GetWalkNodes(float cumulativeTime, JourneyLeg walkLeg)
        {
            var originPoint = ToPoint(walkLeg.FromStop);
            var destinationPoint = ToPoint(walkLeg.ToStop);

            var originIsODPoint = walkLeg.FromStop < 0;
            var destIsOdPoint = walkLeg.ToStop < 0;


            var routeItems = originIsODPoint switch
            {
                true when !destIsOdPoint => PointToPointWalktimeHelper.RouteFinder(destinationPoint, originPoint, PointToPointWalktimeHelper.PointToPointType.DestinationStop, _cp),
                true when destIsOdPoint => Reverse(PointToPointWalktimeHelper.RouteFinder(originPoint, destinationPoint, PointToPointWalktimeHelper.PointToPointType.OneToOne, _cp)),
                false when !destIsOdPoint => Reverse(PointToPointWalktimeHelper.RouteFinder(originPoint, destinationPoint, PointToPointWalktimeHelper.PointToPointType.OriginStop, _cp)),
                _ => Reverse(PointToPointWalktimeHelper.RouteFinder(originPoint, destinationPoint, PointToPointWalktimeHelper.PointToPointType.BothStop, _cp))
            };


            ApplyWalkNodesSimplifier(cumulativeTime, walkLeg, routeItems);
            return routeItems;
        }

        /// <summary>
        /// Walk times are shifted before the list is reversed. For walk times [a, b, c], the shift
        /// gives [b, c, a], and the reversal then leaves [a, c, b] by position.
        /// </summary>
        private List<PTRouteItem> Reverse(List<PTRouteItem> routes)
        {
            MoveWalkTimeInReverseRoute(routes);
            routes.Reverse();
            return routes;
        }

        /// <summary>
        /// The chain of adjacent swaps moves the first item's walk time to the end and shifts each
        /// other walk time one place earlier.
        /// </summary>
        private void MoveWalkTimeInReverseRoute(List<PTRouteItem> routes)
        {
            for (var i = 0; i < routes.Count - 1; i++)
            {
                var current = routes[i];
                var nextItems = routes[i + 1];

                var swapFront = routes[i + 1].WalkTime;
                var swapCurrent = routes[i].WalkTime;

                current.WalkTime = swapFront;
                nextItems.WalkTime = swapCurrent;
            }
        }

        /// <summary>
        /// Route walk times arrive in seconds and are converted to minutes, then summed in order.
        /// For example, 60 s and 120 s become 1 and 2 minutes with running sums 1 and 3. Each sum
        /// sets the cumulative time and the arrival time measured from the leg's start.
        /// </summary>
        private void ApplyWalkNodesSimplifier(float cumulativeTime, JourneyLeg walkLeg, List<PTRouteItem> routeItems)
        {
            var sec = 0.0f;
            foreach (var pTRouteItem in routeItems)
            {
                pTRouteItem.Description = string.Empty;
                pTRouteItem.JourneyType = JourneyType.Walk;
                pTRouteItem.WalkTime = pTRouteItem.WalkTime / MinuteToSec;
                sec += (float)pTRouteItem.WalkTime;
                pTRouteItem.Cumulativetime = Math.Round(cumulativeTime + sec, 2);
                pTRouteItem.StopArrivalTime =
                    TimeUtils.Round(TimeUtils.AddMinutes(walkLeg.Stop1ArrivalTime, sec));
            }

            // The first and last points are relabelled with the leg's end stops; negative ids use
            // the Origin or Destination label and an empty code.
            var headerItem = routeItems.First();
            headerItem.StopName = walkLeg.FromStop < 0 ? "Origin" : _stops[walkLeg.FromStop].Name;
            headerItem.Description = walkLeg.FromStop < 0 ? "Origin" : string.Empty;
            headerItem.StopId = walkLeg.FromStop < 0 ? string.Empty : _stops[walkLeg.FromStop].Code;

            var descriptionItem = routeItems.Last();
            descriptionItem.StopName = walkLeg.ToStop < 0 ? "Destination" : _stops[walkLeg.ToStop].Name;
            descriptionItem.Description = walkLeg.ToStop < 0 ? "Destination" : string.Empty;
            descriptionItem.StopId = walkLeg.ToStop < 0 ? string.Empty : _stops[walkLeg.ToStop].Code;

            // The last row's description finally becomes the waiting text, or empty when the wait
            // is zero.
            descriptionItem.WaitTime = walkLeg.WaitingTime;
            descriptionItem.Description = walkLeg.WaitingTime == 0 ? string.Empty : $"Waiting {walkLeg.WaitingTime:F2}";
        }

        /// <summary>
        /// Coordinates always come from _stops, even for negative ids. The id of a negative stop is
        /// looked up in the destination mapping first, then in the origin mapping. Non-negative ids
        /// pass through unchanged.
        /// </summary>
        private PrivoraPoint ToPoint(int stopID)
        {
            var stop = _stops[stopID];
            return new PrivoraPoint
            {
                Id = stopID < 0 ? _destinationMappings.TryGetValue(stopID, out var destId) ? destId : _originMappings[stopID] : stopID,
                XCoord = stop.XCoord,
                YCoord = stop.YCoord
            };
        }
    }
}
