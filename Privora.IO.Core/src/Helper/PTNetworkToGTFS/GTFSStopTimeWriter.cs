/*
 * Builds GTFS stop times by matching each trip's recorded times to the ordered stops of that
 * trip's route. Trip times and route stops are grouped once by header id. Each trip header then
 * yields one StopTime per route stop, and times are filled in wherever a match is found. It reads
 * StopIdStopCode, so GTFSStopWriter.WriteStops must have run first.
 */
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Core.Helper.GTFSToPTNetwork;
using GTFS.Entities;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS
{
    public class GTFSStopTimeWriter : GTFSWriterBase
    {
        public GTFSStopTimeWriter(GTFSWriterData gtfsWriterData) : base(gtfsWriterData)
        {
        }

        public IEnumerable<StopTime> WriteStopTimes()
        {
            var tripTimesLookup = SpitfirePTNetwork.TripTimes.ToLookup(
                tripTime => tripTime.TripHeaderId, tripTime => tripTime);
            var routeStopsLookup = SpitfirePTNetwork.RouteStops.ToLookup(
                routeStop => routeStop.RouteHeaderId, routeStop => routeStop);

            var iSpitfireTripHeader = SpitfirePTNetwork.TripHeaders;

            var stopTimes = new List<StopTime>();

            foreach (var tripHeader in iSpitfireTripHeader)
            {
                var routeStops = routeStopsLookup[tripHeader.RouteHeaderId].ToList();
                var tripTimes = tripTimesLookup[tripHeader.TripHeaderId].ToList();

                // One entry per route stop, in route order. TripId uses the same invariant-culture
                // trip header id as GTFSTripWriter, so stop times link to their trips.
                var routeStopStopTimeZip = routeStops.Select(x => new StopTime
                {
                    StopId = GTFSWriterData.StopIdStopCode[x.StopId],
                    StopSequence = (uint)x.StopSequence,
                    TripId = tripHeader.TripHeaderId.ToString(CultureInfo.InvariantCulture)
                }).ToList();


                // Position in routeStops of the last match. Each search starts there, so stops
                // that appear twice on a route are matched in order. Example: route A,B,C,B with
                // times for B,C,B gives positions 1, then 2, then 3.
                var totalOffset = 0;

                for (var index = 0; index < tripTimes.Count(); index++)
                {

                    var tripTime = tripTimes[index];
                    var routeStopIndex = routeStops.Skip(totalOffset).ToList().FindIndex(x => x.StopId == tripTime.StopId);

                    // A time whose stop is not found at or after the current position is dropped.
                    if (routeStopIndex <= -1) continue;
                    totalOffset += routeStopIndex;

                    var stopTime = routeStopStopTimeZip[totalOffset];
                    stopTime.DepartureTime = FromPtTime(tripTime.DepartureTime);
                    stopTime.ArrivalTime = FromPtTime(tripTime.ArrivalTime);
                }

                // Route stops that received no arrival or departure time are left out of the
                // result.
                stopTimes.AddRange(routeStopStopTimeZip
                    .Where(x => x.ArrivalTime != null)
                    .Where(x => x.DepartureTime != null));

            }

            return stopTimes;
        }
    }
}
