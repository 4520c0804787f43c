/*
 * Checks a transit network's trip times for implausible hops and marks the affected trip headers
 * as suspended. Stops from the network and from the existing-stop list are merged into one lookup
 * by id. Each hop is given a duration and a rounded straight-line distance. Hops that take zero
 * time over a long distance, or that run too fast, are logged. Their trip headers are then
 * suspended.
 */
using Privora.IO.Contract.CIF.Lite;
using PointMap.Geometry;
using Privora.IO.Contract;
using System.Collections.Generic;
using System;
using System.Linq;
using PointMap;
using PTNetwork = Privora.IO.Contract.CIF.Lite.PTNetwork;

namespace Privora.IO.Core.Helper.TXC
{
    public class TXCValidationChecks
    {
        PTNetwork _network;
        List<Privora.IO.Contract.CIF.Lite.Stop> _existingStops;

        public TXCValidationChecks(PTNetwork network, List<Privora.IO.Contract.CIF.Lite.Stop> existingStops)
        {
            this._network = network;
            this._existingStops = existingStops;
        }

        public void DoValidityChecks()
        {
            if (_network == null)
                return;

            if (!_network.Stops.Any())
                return;

            // Network stops go in first, so an existing stop with the same id is skipped rather
            // than replacing it; a null existing list adds nothing.
            var stops = _network.Stops.ToDictionary(s => s.StopId, s => s);
            _existingStops?.ForEach(s =>
            {
                if (!stops.ContainsKey(s.StopId))
                    stops.Add(s.StopId, s);
            });

            // Using a set means a trip header with several bad hops is still suspended once.
            var toSuspendTripHeaders = new HashSet<int>();

            foreach (var ti in _network.TripTimes)
            {
                // A next-stop id of zero means the row has no following stop to measure against.
                if (ti.NextStopId == 0)
                    continue;

                float duration = TimeHelper.TimeNumberToSecond(ti.NextStopArrivalTime) - TimeHelper.TimeNumberToSecond(ti.DepartureTime);
                var stop = stops[ti.StopId];
                var nextStop = stops[ti.NextStopId];

                // Stops at the zero coordinate are skipped, since no meaningful distance can be
                // derived from them.
                if (((PrivoraPoint)stop).HasSameCoordinationWith(new PrivoraPoint(0, 0), 0))
                    continue;

                if (((PrivoraPoint)nextStop).HasSameCoordinationWith(new PrivoraPoint(0, 0), 0))
                    continue;

                var distance = Math.Round(((PrivoraPoint)nextStop).Distance((PrivoraPoint)stop), 0);

                // Equal times give no speed, so only distance counts: 5000 m or more is flagged,
                // and shorter hops pass.
                if (duration.IsApproximatelyEquals(0, 2.220446049250313e-16))
                {
                    if (distance >= 5000)
                    {
                        if (!toSuspendTripHeaders.Contains(ti.TripHeaderId))
                            toSuspendTripHeaders.Add(ti.TripHeaderId);

                        _network.AddLog(LogType.ZeroTimeButLongDistanceException, $"Leave {stop.Code} at {ti.DepartureTime}, arrive at the same time to {nextStop.Code} and distance is {distance} meter.");
                    }

                    continue;
                }

                // Metres per second times 3.6 gives km/h. For example, 10000 m in 120 s is 83.33
                // m/s, which rounds to 300 km/h and exceeds the 250 limit.
                var speedInKmPerHours = Math.Round(distance / duration * 3.6, 0);
                if (speedInKmPerHours > 250)
                {
                    if (!toSuspendTripHeaders.Contains(ti.TripHeaderId))
                        toSuspendTripHeaders.Add(ti.TripHeaderId);

                    _network.AddLog(LogType.HighSpeedException, $"Leave {stop.Code} at {ti.DepartureTime}, arrive to {nextStop.Code} at {ti.NextStopArrivalTime} and speed is {speedInKmPerHours} km/h.");
                }
            }

            // Suspension happens only after every trip time is scanned; a null header list leaves
            // nothing changed.
            _network.TripHeaders?
                .Where(th => toSuspendTripHeaders.Contains(th.TripHeaderId))
                .ToList()
                .ForEach(th => th.Suspend = true);
        }
    }
}
