using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Core.Extensions;
using PointMap.Delegates;
using PointMap.Geometry;
using Spitfire.Contract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using static Spitfire.Contract.PointToPointWalktimeHelper;

namespace Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2
{
    /// <summary>
    ///     Calculates walk times between relevant entities using different methods.
    /// </summary>
    internal class WalktimeCalculator
    {
        /// <summary>
        /// Divisor applied after distance is turned into seconds by GetTime and after network
        /// results in seconds are converted; 60 seconds make one minute.
        /// </summary>
        private const float MinutesToSecond = 60f;

        /// <summary>
        /// Meters per second, as BaseCalculationParams.WalkSpeed; used as the divisor in GetTime, so
        /// zero would give infinite times.
        /// </summary>
        private readonly double _walkSpeed;

        private readonly double _walkVarianceWhenNotOnNetwork;

        /// <summary>
        /// Defaults to int.MaxValue, which leaves the first-leg search unbounded by distance unless
        /// a caller sets it.
        /// </summary>
        private readonly int _firstCutOffDistance;

        private readonly int _cutOffDistance;

        private readonly int _stopCutOffDistance;

        private readonly RaptorProgressEventHandler _progressHandler;

        /// <summary>
        ///     Contains parameters that are used when using raptor for system accessibility.
        /// </summary>
        /// <param name="walkSpeed">
        ///     Walk speed in meters per second.
        /// </param>
        /// <param name="walkVarianceWhenNotOnNetwork">
        ///     Variance used when calculating euclidean distance and no road network to refer to.
        /// </param>
        /// <param name="cutOffDistance">
        ///     Cut-off distance between zone centroid and stops provided in meters.
        /// </param>
        /// <param name="stopCutOffDistance">
        ///     Cut-off distance between stops provided in meters.
        /// </param>
        internal WalktimeCalculator(double walkSpeed, double walkVarianceWhenNotOnNetwork, int cutOffDistance, int stopCutOffDistance,
            int firstCutoffDistance = int.MaxValue, RaptorProgressEventHandler progressHandler = null)
        {
            _walkSpeed = walkSpeed;

            _walkVarianceWhenNotOnNetwork = walkVarianceWhenNotOnNetwork;

            _cutOffDistance = cutOffDistance;

            _stopCutOffDistance = stopCutOffDistance;

            _firstCutOffDistance = firstCutoffDistance;

            _progressHandler = progressHandler;

        }

        /// <summary>
        ///     Calculates the all to all walk times between the stop provided by using crow's off calculation.
        /// </summary>
        /// <param name="stops">
        ///     Stops for which to calculate the walk times.
        /// </param>
        /// <param name="cancellationToken">
        ///     Token signalizing cancellation.
        /// </param>
        internal Dictionary<int, Dictionary<int, float>> CalculateCrowFlyBetweenStops(List<Stop> stops, CancellationToken cancellationToken = default)
        {
            // Every stop gets an inner dictionary, even one with no neighbour in range, so callers
            // can index by any stop ID.
            var walkTimes = new Dictionary<int, Dictionary<int, float>>();

            foreach (var stop1 in stops)
            {
                walkTimes[stop1.StopId] = new Dictionary<int, float>();

                // A stop is never paired with itself. The comparison is by reference, so two
                // distinct Stop objects with the same ID would both be visited and the later one
                // overwrites the earlier entry.
                foreach (var stop2 in stops.Where(stop => stop != stop1))
                {
                    double distance = stop1.Distance(stop2);

                    // Strict comparison: a stop exactly at the cut-off distance is left out. Pairs
                    // beyond it are absent rather than stored as a sentinel.
                    if (distance < _stopCutOffDistance)
                    {
                        walkTimes[stop1.StopId][stop2.StopId] = GetTime(distance);
                    }
                }
            }
            return walkTimes;
        }

        /// <summary>
        ///     Calculates the all to all walk times between the stop provided by using road network.
        /// </summary>
        /// <param name="stops">
        ///     Stops to use as sources and targets.
        /// </param>
        /// <param name="saveGraph">
        ///     Determines whether the graph will be saved on disk or not.
        /// </param>
        /// <param name="normalizeRoads">
        ///     Determines whether to normalize the roads or not.
        /// </param>
        /// <param name="cancellationToken">
        ///     Token signalizing cancellation.
        /// </param>
        /// <returns>
        /// </returns>
        internal Dictionary<int, Dictionary<int, float>> CalculateWalkTimeOnRoad(
            Dictionary<string, PrivoraFeature> roadNetworkFeatures, List<Stop> stops,
            bool saveGraph, bool normalizeRoads, CancellationToken cancellationToken = default)
        {
            var walkTimes = new Dictionary<int, Dictionary<int, float>>();

            var calculationParams = new RoadCalculationParams
            {
                AccessibilityType = AccessibilityType.DrivingWalking,
                CalculationType = CalculationType.NetworkTime,
                WalkVarianceWhenNotOnNetwork = _walkVarianceWhenNotOnNetwork,
                WalkSpeed = _walkSpeed,
                NormalizeRoads = normalizeRoads,
                ReturnAccessibleResultOnly = true
            };

            // A symmetric all-to-all run over the stops, with no cap on how many targets each
            // source keeps. Progress from the helper is relayed under the direct point-to-point
            // stage.
            Dictionary<int, Dictionary<int, double>> directWalkTimesInSeconds = PointToPointsWalkTimeMultiThread(
                calculationParams, roadNetworkFeatures, true, _stopCutOffDistance, stops,
                PointToPointType.OneToOneSymmetricAll, int.MaxValue, saveGraph, 0f, 100f, 0, 100,
                cancellationToken: cancellationToken,
                notifier: x =>
                {
                    _progressHandler?.Invoke(new RaptorProgressEventArgs(RaptorStagesEnum.PointToPoint_Direct, x.PercentProgress));
                });

            // Convert seconds to minutes.
            ConvertResultsFromSecondToMin(directWalkTimesInSeconds, calculationParams.IgnoreValue);

            // Only sources present in the helper result get an entry, unlike the crow-fly variant,
            // which creates one for every stop. The token is checked while iterating, so a
            // cancelled run can stop part way.
            foreach (var fromStopId in directWalkTimesInSeconds.Keys.WithCancellation(cancellationToken))
            {
                walkTimes[fromStopId] = new Dictionary<int, float>();

                foreach (int toStopId in directWalkTimesInSeconds[fromStopId].Keys.WithCancellation(cancellationToken))
                {
                    // Entries equal to IgnoreValue are copied unchanged as floats, so the sentinel
                    // survives into the returned matrix.
                    walkTimes[fromStopId][toStopId] = (float)directWalkTimesInSeconds[fromStopId][toStopId];
                }
            }

            return walkTimes;
        }

        /// <summary>
        ///     Calculates the walk time between zone origins and destinations to stops.
        /// </summary>
        /// <param name="stops">
        ///     Stops for which to calculate the travel time.
        /// </param>
        /// <param name="origins">
        ///     Origins from which to calculate.
        /// </param>
        /// <param name="destinations">
        ///     Destinations for which to calculate.
        /// </param>
        /// <param name="cancellationToken">
        ///     Token signalizing cancellation.
        /// </param>
        /// <returns>
        /// </returns>
        internal PointsToStopsWalkTimes CalculatePointsToStopsCrowFly(List<Stop> stops,
            List<PrivoraPoint> origins, List<PrivoraPoint> destinations, CancellationToken cancellationToken = default)
        {
            // Each dictionary is written by only one of the two tasks below, so the tasks need no
            // locking between them.
            var toStops = new Dictionary<int, Dictionary<int, double>>();
            var fromStops = new Dictionary<int, Dictionary<int, double>>();

            // Origins and destinations are processed in parallel. Each point gets an inner
            // dictionary even if no stop lies within the cut-off.
            var task1 = Task.Run(() =>
            {
                foreach (var point in origins.WithCancellation(cancellationToken))
                {
                    toStops[point.Id] = new Dictionary<int, double>();

                    foreach (var stop in stops)
                    {
                        double distance = point.Distance(stop);

                        // Origin and destination legs use the zone cut-off, not the stop-to-stop
                        // cut-off. The comparison is strict.
                        if (distance < _cutOffDistance)
                        {
                            toStops[point.Id][stop.StopId] = GetTime(distance);
                        }
                    }
                }
            }, cancellationToken);

            var task2 = Task.Run(() =>
            {
                foreach (var point in destinations.WithCancellation(cancellationToken))
                {
                    fromStops[point.Id] = new Dictionary<int, double>();

                    foreach (var stop in stops)
                    {
                        double distance = point.Distance(stop);

                        if (distance < _cutOffDistance)
                        {
                            fromStops[point.Id][stop.StopId] = GetTime(distance);
                        }
                    }
                }
            }, cancellationToken);

            // Blocks until both tasks finish. A cancellation or failure in either task surfaces
            // here as an AggregateException.
            Task.WaitAll(task1, task2);

            return new PointsToStopsWalkTimes(toStops, fromStops);
        }

        /// <summary>
        ///     Calculates the walk time between zone origins and destinations to stops using road network.
        /// </summary>
        /// <param name="stops">
        ///     Stops for which to calculate the travel time.
        /// </param>
        /// <param name="origins">
        ///     Origins from which to calculate.
        /// </param>
        /// <param name="destinations">
        ///     Destinations for which to calculate.
        /// </param>
        /// <param name="saveGraph">
        ///     Determines whether the graph will be saved on disk or not.
        /// </param>
        /// <param name="normalizeRoads">
        ///     Determines whether to normalize the roads or not.
        /// </param>
        /// <param name="cancellationToken">
        ///     Token signalizing cancellation.
        /// </param>
        internal PointsToStopsWalkTimes CalculatePointsToStopsOnRoad(
            Dictionary<string, PrivoraFeature> roadNetworkFeatures, List<Stop> stops,
            List<PrivoraPoint> origins, List<PrivoraPoint> destinations, bool saveGraph,
            bool normalizeRoads, int maxNumberOfFirstStops, CancellationToken cancellationToken)
        {
            // MaxExternalConnectionDistance bounds how far a point may lie off the network. The
            // search radius passed below is the first-leg cut-off.
            var calculationParams = new RoadCalculationParams
            {
                MaxExternalConnectionDistance = _cutOffDistance,
                AccessibilityType = AccessibilityType.DrivingWalking,
                CalculationType = CalculationType.NetworkTime,
                WalkVarianceWhenNotOnNetwork = _walkVarianceWhenNotOnNetwork,
                WalkSpeed = _walkSpeed,
                NormalizeRoads =  normalizeRoads,
                ReturnAccessibleResultOnly = true
            };

            // From origins to stops.
            Dictionary<int, Dictionary<int, double>> toStopsInSeconds = PointToPointsWalkTimeMultiThread(
                calculationParams, roadNetworkFeatures, true, _firstCutOffDistance, stops,
                PointToPointType.OneToMany, maxNumberOfFirstStops, saveGraph, 0f, 100f, 0, 100, origins,
                cancellationToken, x =>
                {
                    _progressHandler?.Invoke(new RaptorProgressEventArgs(RaptorStagesEnum.PointToPoint_WalkToStops, x.PercentProgress));
                });
            ConvertResultsFromSecondToMin(toStopsInSeconds, calculationParams.IgnoreValue);

            // From stops to destinations.
            Dictionary<int, Dictionary<int, double>> fromStopsInSeconds = PointToPointsWalkTimeMultiThread(
                calculationParams, roadNetworkFeatures, true, _firstCutOffDistance, stops,
                PointToPointType.ManyToOneInverse, maxNumberOfFirstStops, saveGraph, 0f, 100f, 0, 100, destinations,
                cancellationToken, x =>
                {
                    _progressHandler?.Invoke(new RaptorProgressEventArgs(RaptorStagesEnum.PointToPoint_StopsToWalk, x.PercentProgress));
                });
            ConvertResultsFromSecondToMin(fromStopsInSeconds, calculationParams.IgnoreValue);

            // Despite the variable names, both dictionaries now hold minutes after the in-place
            // conversion above.
            return new PointsToStopsWalkTimes(toStopsInSeconds, fromStopsInSeconds);
        }

        /// <summary>
        ///     Returns the dictionary which represents direct walks between origins and destinations that are less then threshold.
        /// </summary>
        /// <param name="calculationParams">
        ///     Calculation parameters used when calculating travel times.
        /// </param>
        /// <param name="saveGraph">
        ///     Determines whether the graph will be saved on disk or not.
        /// </param>
        /// <param name="cancellationToken">
        ///     Token signalizing cancellation.
        /// </param>
        /// <returns>
        /// </returns>
        internal Dictionary<int, Dictionary<int, float>> CalculateDirectWalk(PTCalculationParams calculationParams,
            bool saveGraph, CancellationToken cancellationToken = default)
        {
            // Pairs are first pruned by crow-fly distance and capped at a number of destinations
            // per origin, so only the kept pairs are routed on the network.
            var pairs = MultipleDistanceDijkstraHelper.LimiteNumberOfDestinationPerEachOrigin(calculationParams.Origins, calculationParams.Destinations,
                calculationParams.MaxODCrowFliesDistance, calculationParams.MaxNumberOfDestinationPerOrigin, calculationParams.ODMatching);
            // The progress window runs from 50 to 100, so this stage reports the second half of
            // the overall progress bar.
            Dictionary<int, Dictionary<int, double>> directWalks = OriginToDestinationWalkTime(calculationParams, saveGraph, calculationParams.Features,
                pairs, 50, 50, 0, 100, x =>
                {
                    _progressHandler?.Invoke(new RaptorProgressEventArgs(RaptorStagesEnum.DirectWalk_Net, x.PercentProgress));
                }, cancellationToken: cancellationToken);

            var result = new Dictionary<int, Dictionary<int, float>>();

            foreach (int originID in directWalks.Keys)
            {
                foreach (int destinationID in directWalks[originID].Keys)
                {
                    double walkTime = directWalks[originID][destinationID];
                    // Unreachable pairs, marked with IgnoreValue, are dropped rather than stored.
                    if (walkTime != calculationParams.IgnoreValue)
                    {
                        if (!result.ContainsKey(destinationID))
                        {
                            result[destinationID] = new Dictionary<int, float>();
                        }

                        // The result is inverted to destination, then origin, so lookups start
                        // from the target.
                        result[destinationID][originID] = (float)walkTime;
                    }
                }
            }

            return result;
        }

        /// <summary>
        ///     Calculate travel time in minutes using the crow's fly formula.
        /// </summary>
        /// <param name="distance">
        ///     Distance in meters.
        /// </param>
        /// <returns></returns>
        private float GetTime(double distance)
        {
            // The variance stretches straight-line distance to approximate a path. For example,
            // 1200 m × 1.2 / 1.33 m/s gives 1083 s, and 1083 / 60 gives 18 minutes.
            return (float)(distance * _walkVarianceWhenNotOnNetwork / _walkSpeed) / MinutesToSecond;
        }

        /// <summary>
        /// Mutates in place. Keys are snapshotted with ToList because values are reassigned while
        /// iterating. Entries equal to the sentinel are left intact so they still compare equal
        /// afterwards.
        /// </summary>
        private void ConvertResultsFromSecondToMin(IReadOnlyDictionary<int, Dictionary<int, double>> results, int ignoreValue)
        {
            foreach (int fromStopId in results.Keys.ToList())
            {
                foreach (int toStopId in results[fromStopId].Keys.ToList())
                {
                    if (results[fromStopId][toStopId] != ignoreValue)
                    {
                        // For example, 540 seconds becomes 9 minutes.
                        results[fromStopId][toStopId] /= MinutesToSecond;
                    }
                }
            }
        }
    }

    /// <summary>
    ///     Represents a return type containing walk times from zone origins to stops and vice versa.
    /// </summary>
    internal readonly struct PointsToStopsWalkTimes
    {
        internal readonly Dictionary<int, Dictionary<int, double>> ToStops;
        internal readonly Dictionary<int, Dictionary<int, double>> FromStops;

        /// <summary>
        /// The second parameter shadows the field, so this.FromStops is needed to assign the field
        /// rather than the parameter.
        /// </summary>
        public PointsToStopsWalkTimes(Dictionary<int, Dictionary<int, double>> toStops, Dictionary<int, Dictionary<int, double>> FromStops)
        {
            ToStops = toStops;
            this.FromStops = FromStops;
        }
    }
}
