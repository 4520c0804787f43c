/*
 * Checks each trip of a PTNetwork for implausible links between consecutive stops and suspends
 * trips that fail. The constructor indexes stops by id, route headers by service, trip headers by
 * route header and trip times by trip header, so Validate can walk services, then their routes,
 * then their trips without rescanning the lists. Each trip goes through three checks in turn. Each
 * check logs only the first offending link it finds, sets Suspend and stops, but the later checks
 * still run, so one trip can produce up to three log entries.
 */
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Library;
using PointMap;
using System.Linq;
using System.Threading;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    internal class PTNetworkValidator
    {
        /// <summary>
        /// 2 KM between 2 stations. If both times are zeros. then it is a timing error!
        /// </summary>
        const double LongDistance = 2000;

        /// <summary>
        /// Maximum plausible speed in Km/h between two stops: 3 * 64.36 = 193.08
        /// </summary>
        const double FastTimingLinkThreshold = 64.36 * 3;

        private readonly PTNetwork _ptNetwork;
        /// <summary>
        /// ToDictionary throws if two stops share a StopId; links whose stops are absent from this
        /// dictionary are skipped by every check.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, Stop> _stopsDictionary;
        /// <summary>
        /// A missing key in these lookups yields an empty sequence, so services without routes and
        /// routes without trips are passed over.
        /// </summary>
        private readonly ILookup<int, RouteHeader> _routeHeaderLookup;
        private readonly ILookup<int, TripHeader> _tripHeaderLookup;
        private readonly ILookup<int, TripTime> _tripTimeLookup;

        public PTNetworkValidator(PTNetwork pTNetwork)
        {
            _ptNetwork = pTNetwork;

            _stopsDictionary = _ptNetwork.Stops.ToDictionary(x => x.StopId, x => x);
            _routeHeaderLookup = _ptNetwork.RouteHeaders.ToLookup(r => r.ServiceId);
            _tripHeaderLookup = _ptNetwork.TripHeaders.ToLookup(t => t.RouteHeaderId);
            _tripTimeLookup = _ptNetwork.TripTimes.ToLookup(t => t.TripHeaderId);
        }

        public void Validate(CancellationToken cancellationToken = default)
        {
            foreach (var service in _ptNetwork.Services)
            {
                foreach (var route in _routeHeaderLookup[service.ServiceId])
                {
                    // Cancellation is checked once per route, so all trips of the current route
                    // finish before an OperationCanceledException is thrown.
                    cancellationToken.ThrowIfCancellationRequested();
                    foreach (var trip in _tripHeaderLookup[route.RouteHeaderId])
                    {
                        ValidateTrip(trip, service);
                    }
                }
            }
        }

        private void ValidateTrip(TripHeader trip, BaseService service)
        {
            // Materialised once because each of the three checks enumerates the times again.
            var tripTimes = _tripTimeLookup[trip.TripHeaderId].ToList();

            CheckBackwardTimingLinks(tripTimes, trip, service);
            CheckLongDistanceZeroTimeLinks(tripTimes, trip, service);
            CheckFastTimingLinks(tripTimes, trip, service);
        }

        private void CheckBackwardTimingLinks(System.Collections.Generic.IEnumerable<TripTime> tripTimes, TripHeader trip, BaseService service)
        {
            foreach (var tripTime in tripTimes)
            {
                // Only links with a non-negative NextStopId whose two stops are both in the
                // dictionary are judged; others are skipped without a log entry.
                if (tripTime.NextStopId >= 0
                    && _stopsDictionary.ContainsKey(tripTime.StopId)
                    && _stopsDictionary.ContainsKey(tripTime.NextStopId))
                {
                    double nextStopArrivalTime = TimeHelper.TimeNumberToSecond(tripTime.NextStopArrivalTime);
                    double prevStopDepartureTime = TimeHelper.TimeNumberToSecond(tripTime.DepartureTime);
                    // The delta runs from departing this stop to arriving at the next; departing
                    // at 600 s and arriving at 540 s gives -60, which flags the trip.
                    double departureArrivalDelta = nextStopArrivalTime - prevStopDepartureTime;

                    if (departureArrivalDelta < 0)
                    {
                        _ptNetwork.AddLog(LogType.BackwardTimingException, $"Service {service.Number}, Stop ID {_stopsDictionary[tripTime.NextStopId].Code}, Dept Time {tripTime.NextStopDepartureTime}, Arr Time {tripTime.NextStopArrivalTime}, " +
                                                                                        $"Previous Stop ID {_stopsDictionary[tripTime.StopId].Code} Dept Time, {tripTime.DepartureTime} Arr Time {tripTime.ArrivalTime}");
                        // Returning after the first backward link means at most one such log entry
                        // per trip.
                        trip.Suspend = true;
                        return;
                    }
                }
            }
        }

        private void CheckLongDistanceZeroTimeLinks(System.Collections.Generic.IEnumerable<TripTime> tripTimes, TripHeader trip, BaseService service)
        {
            foreach (var tripTime in tripTimes)
            {
                if (tripTime.NextStopId >= 0
                    && _stopsDictionary.ContainsKey(tripTime.StopId)
                    && _stopsDictionary.ContainsKey(tripTime.NextStopId))
                {
                    double nextStopArrivalTime = TimeHelper.TimeNumberToSecond(tripTime.NextStopArrivalTime);
                    double prevStopDepartureTime = TimeHelper.TimeNumberToSecond(tripTime.DepartureTime);
                    double departureArrivalDelta = nextStopArrivalTime - prevStopDepartureTime;

                    // Only links timed as zero are checked here; links with a non-zero delta are
                    // handled by CheckFastTimingLinks.
                    if (departureArrivalDelta.IsApproximatelyEquals(0))
                    {
                        Stop prevStop = _stopsDictionary[tripTime.StopId];
                        Stop nextStop = _stopsDictionary[tripTime.NextStopId];
                        double distance = LocationHelpers.Distance(prevStop.YCoord, prevStop.XCoord, nextStop.YCoord, nextStop.XCoord, LocationHelpers.DistanceUnit.KiloMeter);
                        // Kilometres are converted to whole metres before comparing with
                        // LongDistance, so 2.0004 km rounds to 2000 m and passes, while 2.0006 km
                        // becomes 2001 m and is flagged.
                        distance = System.Math.Round(distance * 1000d, 0);

                        if (distance > LongDistance)
                        {
                            _ptNetwork.AddLog(LogType.ZeroTimeButLongDistanceException, $"Service {service.Number}, Leave {prevStop.Code} at {tripTime.DepartureTime}," +
                                                                                $" arrive at same time to {nextStop.Code} and distance is {distance}");
                            trip.Suspend = true;
                            return;
                        }
                    }
                }
            }
        }

        private void CheckFastTimingLinks(System.Collections.Generic.IEnumerable<TripTime> tripTimes, TripHeader trip, BaseService service)
        {
            foreach (var tripTime in tripTimes)
            {
                if (tripTime.NextStopId >= 0
                    && _stopsDictionary.ContainsKey(tripTime.StopId)
                    && _stopsDictionary.ContainsKey(tripTime.NextStopId))
                {
                    double nextStopArrivalTime = TimeHelper.TimeNumberToSecond(tripTime.NextStopArrivalTime);
                    double prevStopDepartureTime = TimeHelper.TimeNumberToSecond(tripTime.DepartureTime);
                    double departureArrivalDelta = nextStopArrivalTime - prevStopDepartureTime;

                    // Zero-time links are skipped here so the speed never comes from a zero
                    // duration; CheckLongDistanceZeroTimeLinks covers them instead.
                    if (!departureArrivalDelta.IsApproximatelyEquals(0))
                    {
                        Stop prevStop = _stopsDictionary[tripTime.StopId];
                        Stop nextStop = _stopsDictionary[tripTime.NextStopId];
                        double distance = LocationHelpers.Distance(prevStop.YCoord, prevStop.XCoord, nextStop.YCoord, nextStop.XCoord, LocationHelpers.DistanceUnit.KiloMeter);
                        // Abs turns a backward link's negative delta into a positive duration, so
                        // that link can also be reported here as too fast.
                        double durationHours = System.Math.Abs(departureArrivalDelta) / 3600;
                        // Speed is rounded to whole km/h before the comparison: 10 km in 120 s is
                        // 10 / 0.0333 = 300 km/h, above the 193.08 threshold, while 193.4 rounds
                        // to 193 and passes.
                        double speed = System.Math.Round(distance / durationHours, 0);

                        if (speed > FastTimingLinkThreshold)
                        {
                            _ptNetwork.AddLog(LogType.HighSpeedException, $"Service {service.Number}, Leave {prevStop.Code} at {tripTime.DepartureTime} " +
                                                                      $"to {nextStop.Code} at {tripTime.NextStopArrivalTime} and speed is {speed} Km/h.");
                            trip.Suspend = true;
                            return;
                        }
                    }
                }
            }
        }
    }
}
