/*
 * Turns the GTFS trips of each route into route headers on the matching services. The constructor
 * groups every feed trip by route id once and keeps the distinct (direction, headsign) pairs.
 * ReadRouteHeaders then looks up each service's GTFS route id, builds one header per pair and
 * appends the headers to that service. One counter numbers headers across all calls on a reader,
 * and each header is also registered in the shared reader data under its route, direction and
 * headsign.
 */
using Privora.IO.Contract.CIF.Lite;
using GTFS.Entities;
using GTFS.Entities.Enumerations;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    public class GTFSRouteHeaderReader : GTFSReaderBase
    {
        /// <summary>
        /// Maps a route id to its distinct (direction, headsign) pairs, so two trips with the same
        /// direction but different headsigns yield two entries.
        /// </summary>
        private readonly Dictionary<string, List<(DirectionType? directionId, string headSign)>> _routeIdDirections;
        /// <summary>
        /// Last issued header id; it is pre-incremented, so the first header gets 1.
        /// </summary>
        private int _routeHeaderId;

        public GTFSRouteHeaderReader(GTFSReaderData gtfsReaderData) : base(gtfsReaderData)
        {
            _routeIdDirections = GtfsFeed.Trips.GroupBy(x => x.RouteId).ToDictionary(x => x.Key, x => x.Select(t => (t.Direction, t.Headsign)).Distinct().ToList());
        }

        public void ReadRouteHeaders(List<Service> services)
        {
            foreach (var service in services)
            {
                var routeId = GTFSReaderData.RouteIds[service.ServiceId];
                var directions = GetAvailableDirections(routeId);
                var routeHeaders = GetRouteHeaders(service, routeId, directions);

                service.RouteHeaders.AddRange(routeHeaders);
            }
        }

        private IEnumerable<RouteHeader> GetRouteHeaders(Service service, string routeId, IEnumerable<(DirectionType? directionId, string headSign)> directions)
        {
            var list = new List<RouteHeader>();

            foreach (var (directionId, headSign) in directions)
            {
                var routeDirectionId = GetRouteDirectionId(directionId);

                var routeHeader = new RouteHeader
                {
                    ServiceId = service.ServiceId,
                    Service = service,
                    RouteHeaderId = ++_routeHeaderId,
                    Code = routeId,
                    Description = headSign,
                    RouteDirectionId = routeDirectionId,
                    Suspend = service.Suspend
                };

                list.Add(routeHeader);
                GTFSReaderData.RouteIdDirectionIdRouteIndex.Add((routeId, directionId, headSign), routeHeader);
            }

            return list;
        }

        /// <summary>
        /// OneDirection maps to 6 and OppositeDirection to 7, while a missing direction or any
        /// other value falls through to 8.
        /// </summary>
        private static int GetRouteDirectionId(DirectionType? tripDirectionId)
        {
            if (tripDirectionId.HasValue)
            {
                switch (tripDirectionId)
                {
                    case DirectionType.OneDirection:
                        return 6;

                    case DirectionType.OppositeDirection:
                        return 7;
                }
            }

            return 8;
        }

        private IEnumerable<(DirectionType? directionId, string headSign)> GetAvailableDirections(string routeId)
        {
            // A route with no trips is absent from the map, so it gets an empty list and its
            // service receives no headers.
            _routeIdDirections.TryGetValue(routeId, out var directions);
            return directions ?? new List<(DirectionType?, string)>();
        }
    }
}
