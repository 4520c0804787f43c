/*
 * Splits route headers by stop pattern and gives each header its ordered route stops. For every
 * header, the stop ids of each trip become a string list that is handed to the pattern finder. A
 * single non-empty pattern just sets the stops on that header. Several patterns split the trips
 * across the existing header plus one cloned header per extra pattern. New header ids continue
 * past the highest existing one through a ref counter, and route stop ids come from one counter
 * shared by all headers. Route headers must already carry their trip headers when ReadRouteStops
 * runs.
 */
using Privora.IO.Contract.CIF.Lite;
using PointMap.Service.PatternFinder;
using System.Collections.Generic;
using System.Linq;
using PointMap.PatternFinder;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    public class GTFSRouteStopReader : GTFSReaderBase
    {
        private int _routeStopId;
        private readonly ListPatternFinder _patterFinder;

        public GTFSRouteStopReader(GTFSReaderData gtfsReaderData) : base(gtfsReaderData)
        {
            _routeStopId = 0;
            _patterFinder = new ListPatternFinder();
        }

        public void ReadRouteStops(List<Service> services)
        {
            // If no service has a route header, Max throws on the empty sequence; otherwise new
            // ids start one past the largest, e.g. headers 1 to 4 give 5.
            var maxRouteHeaderId = services.SelectMany(r => r.RouteHeaders).Max(r => r.RouteHeaderId) + 1;

            foreach (var service in services)
            {
                // Iterates a copy because split-off headers are appended to this same list inside
                // the loop.
                foreach (var routeHeader in service.RouteHeaders.ToList())
                {
                    var newRouteHeaders = GetRouteHeadersWithRouteStops(routeHeader, ref maxRouteHeaderId);
                    service.RouteHeaders.AddRange(newRouteHeaders);
                }
            }
        }

        private IEnumerable<RouteHeader> GetRouteHeadersWithRouteStops(RouteHeader routeHeader, ref int maxRouteHeaderId)
        {
            var tripHeaders = routeHeader.TripHeaders;
            // Keyed by TripHeaderId, so duplicate trip header ids throw here.
            var patternFinderList = tripHeaders.ToDictionary(tripHeader => tripHeader.TripHeaderId,
                tripHeader => tripHeader.TripTimes.Select(t => t.StopId.ToString()).ToList());
            var listTripHeaderDictionary = tripHeaders.ToDictionary(tripHeader => tripHeader.TripHeaderId);

            var patterResult = _patterFinder.Find(patternFinderList, TypeOfPatternFinder.CreatePattern);
            var patterns = patterResult.Patterns.Where(p => p.Value.Count > 0).ToArray();

            if (patterns.Length == 1)
            {
                var pr = GetRouteStops(routeHeader.RouteHeaderId, patterns[0].Value);
                routeHeader.RouteStops = pr;

                return new List<RouteHeader>();
            }
            else
            {
                var trips = new List<RouteHeader>();

                // Inverts the trip-to-pattern map into pattern key to list of trip header ids.
                var tripPatternDictionary = patterResult.ListToPatternMapper
                    .GroupBy(m => m.Value)
                    .ToDictionary(x => x.Key, x => x.Select(t => t.Key).ToList());

                routeHeader.TripHeaders.Clear();

                var description = routeHeader.Description;

                for (int i = 0; i < patterns.Length; i++)
                {
                    var pattern = patterns[i];
                    var routeId = 0;
                    RouteHeader trip;

                    // The first pattern reuses the original header and its id; since that header
                    // is already in the service, it is skipped in the returned list.
                    if (i == 0)
                    {
                        routeId = routeHeader.RouteHeaderId;
                        trip = routeHeader;
                    }
                    else
                    {
                        routeId = maxRouteHeaderId;

                        trip = new RouteHeader
                        {
                            Code = routeHeader.Code,
                            ServiceId = routeHeader.ServiceId,
                            Service = routeHeader.Service,
                            RouteDirectionId = routeHeader.RouteDirectionId,
                            Suspend = routeHeader.Suspend,
                        };
                        maxRouteHeaderId++;
                    }

                    trip.RouteHeaderId = routeId;
                    // E.g. headsign "Centre" with three patterns yields "Centre (Route Pattern 1)"
                    // through "Centre (Route Pattern 3)".
                    trip.Description = $"{description} (Route Pattern {i + 1})";
                    trips.Add(trip);

                    var tripStops = GetRouteStops(routeId, pattern.Value);
                    trip.RouteStops = tripStops;

                    var listTripHeaders = tripPatternDictionary[pattern.Key].Select(id => listTripHeaderDictionary[id]);

                    foreach (var listTripHeader in listTripHeaders)
                    {
                        // Each trip moves to the header of its pattern and takes that header's id.
                        listTripHeader.RouteHeaderId = routeId;

                        trip.TripHeaders.Add(listTripHeader);
                    }
                }

                return trips.Skip(1);
            }
        }

        private List<RouteStop> GetRouteStops(int routeHeaderPk, List<string> stops)
        {
            // The sequence restarts at 1 for each list while route stop ids keep counting. For
            // example, stops "12" and "40" after id 5 get ids 6 and 7 with sequences 1 and 2. The
            // strings came from integer stop ids, so int.Parse reads them back.
            var stopSeq = 0;

            return stops.Select(x =>
            {
                var id = ++_routeStopId;

                return new RouteStop
                {
                    RouteStopId = id,
                    StopId = int.Parse(x),
                    RouteHeaderId = routeHeaderPk,
                    StopSequence = ++stopSeq
                };
            }).ToList();
        }
    }
}
