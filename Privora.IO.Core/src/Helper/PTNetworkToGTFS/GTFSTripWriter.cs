/*
 * Produces one GTFS trip per trip header and stores the trip-code maps in the shared writer data.
 * The constructor indexes route headers and route directions by id. WriteTrips then fills in
 * direction, service, route and headsign for each header. It uses those indexes and maps from the
 * writer data that Convert has the route and calendar writers run before this one.
 */
using Privora.IO.Contract.CIF.Lite;
using GTFS.Entities;
using GTFS.Entities.Enumerations;
using PointMap;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS
{
    public class GTFSTripWriter : GTFSWriterBase
    {
        private readonly Dictionary<int, string> _routeDirectionName;
        private readonly Dictionary<int, int> _routeHeaderIdDirection;
        private readonly Dictionary<int, RouteHeader> _routeHeaderIdRoute;

        public GTFSTripWriter(GTFSWriterData gtfsWriterData) : base(gtfsWriterData)
        {
            _routeHeaderIdDirection = SpitfirePTNetwork.RouteHeaders.ToDictionary(x => x.RouteHeaderId,
                x => x.RouteDirectionId);

            // Only the lowercased first letter of each direction name is kept, and GetDirectionId
            // compares it with "i" and "o".
            _routeDirectionName = SpitfirePTNetwork.RouteDirections.ToDictionary(x => x.RouteDirectionId,
                x => x.Name.ToLower()[0].ToString(CultureInfo.InvariantCulture));

            _routeHeaderIdRoute = SpitfirePTNetwork.RouteHeaders.ToDictionary(x => x.RouteHeaderId);
        }

        public IEnumerable<Trip> WriteTrips()
        {
            var iSpitfireTripHeader = SpitfirePTNetwork.TripHeaders;

            var index = 0;

            // Numbers distinct codes from 1 in first-seen order: codes A, B, A give A=1 and B=2.
            GTFSWriterData.TripHeaderCodeTripId = iSpitfireTripHeader
                .DistinctBy(x => x.Code)
                .ToDictionary(x => x.Code, x => ++index);


            var trips = iSpitfireTripHeader.Select(tripHeader =>
                new Trip
                {
                    Direction = GetDirectionId(tripHeader.RouteHeaderId),
                    Id = tripHeader.TripHeaderId.ToString(CultureInfo.InvariantCulture),
                    ServiceId = GetServiceId(tripHeader.TripHeaderId),
                    RouteId = GetRouteId(tripHeader.RouteHeaderId),
                    Headsign = _routeHeaderIdRoute[tripHeader.RouteHeaderId].Description

                }).ToList();

            GTFSWriterData.TripIdTripCode = iSpitfireTripHeader.ToDictionary(tripHeader => tripHeader.TripHeaderId
            , tripHeader => tripHeader.Code);

            return trips;
        }

        /// <summary>
        /// Returns null when the route's direction id has no name, or when the name starts with
        /// another letter.
        /// </summary>
        private DirectionType? GetDirectionId(int routeHeaderId)
        {
            var directionId = _routeHeaderIdDirection[routeHeaderId];

            if (!_routeDirectionName.ContainsKey(directionId)) return null;

            var direction = _routeDirectionName[directionId];

            if (direction == "i") return DirectionType.OppositeDirection;
            if (direction == "o") return DirectionType.OneDirection;

            return null;
        }

        private string GetServiceId(int tripHeaderId)
        {
            // Takes the first service whose trip list holds the header. First throws if no service
            // does.
            var serviceId = GTFSWriterData.ServiceIdTripHeaderIds.First(x => x.Value.Contains(tripHeaderId)).Key;

            return serviceId.ToString(CultureInfo.InvariantCulture);
        }
    }
}
