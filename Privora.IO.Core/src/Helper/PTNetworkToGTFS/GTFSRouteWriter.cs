/*
 * Creates one GTFS route per route header, taking the type, names and agency from the header's
 * service. Route ids start from the header's Code and are made unique with a numeric suffix. The
 * chosen id is recorded in RouteHeaderIdToRouteId and written back into the header's Code, which
 * the fare writers rely on. Private helpers find, for each route header, other headers whose stop
 * sequence is its exact reverse.
 */
using Privora.IO.Contract.CIF.Lite;
using GTFS.Entities;
using Route = GTFS.Entities.Route;
using GTFS.Entities.Enumerations;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS
{
    /// <summary>
    /// Writes the GTFS Route
    /// </summary>
    public class GTFSRouteWriter : GTFSWriterBase
    {
        private readonly IDictionary<VehicleType, RouteTypeExtended> _vehicleTypeMapper;
        public GTFSRouteWriter(GTFSWriterData gtfsWriterData, IDictionary<VehicleType, RouteTypeExtended> vehicleTypeMapper)
            : base(gtfsWriterData)
        {
            _vehicleTypeMapper = vehicleTypeMapper;
        }

        /// <summary>
        /// Write Routes
        /// </summary>
        public IEnumerable<Route> WriteRoutes()
        {
            var routeHeaders = SpitfirePTNetwork.RouteHeaders;
            // Throws if two services share a ServiceId. The lookup below throws if a header's
            // service is missing.
            var services = SpitfirePTNetwork.Services
                .ToDictionary(
                    x => x.ServiceId,
                    x => x
                );

            // Counts repeats per code: the first header with code "X" gets "X", the next gets
            // "X_1", then "X_2".
            var master = new Dictionary<string, int>();
            var result = new List<Route>();
            foreach (RouteHeader routeHeader in routeHeaders)
            {
                var service = services[routeHeader.ServiceId] as Service;
                string id;

                if (master.ContainsKey(routeHeader.Code))
                {
                    id = routeHeader.Code + "_" + ++master[routeHeader.Code];
                }
                else
                {
                    id = routeHeader.Code;
                    master.Add(routeHeader.Code, 0);
                }

                result.Add(new Route
                {
                    Type = GetRouteType(service.VehicleType),
                    Id = id,
                    LongName = service.Notes,
                    ShortName = service.Number,
                    Description = routeHeader.Description,
                    AgencyId = service.OperatorId,
                });

                // Add throws if the same RouteHeaderId appears twice.
                GTFSWriterData.RouteHeaderIdToRouteId.Add(routeHeader.RouteHeaderId, id);
                // The fare writers match headers to routes by this rewritten code.
                routeHeader.Code = id;
            }

            return result;
        }

        private RouteTypeExtended GetRouteType(VehicleType vehicleType)
        {
            if (!_vehicleTypeMapper.ContainsKey(vehicleType))
            {
                // An unmapped vehicle type yields -1 instead of throwing.
                return (RouteTypeExtended)(-1);
            }

            return _vehicleTypeMapper[vehicleType];
        }

        /// <summary>
        /// Returns, for each route header id, the ids of headers whose stops run in reverse order.
        /// A header with no such match maps to a list holding only itself.
        /// </summary>
        private Dictionary<int, List<int>> GetSameDirections(IEnumerable<RouteHeader> routeHeaders)
        {
            var routestops = SpitfirePTNetwork.RouteStops
                        .ToLookup(x => x.RouteHeaderId,
                        x => x.StopId);

            var result = new Dictionary<int, List<int>>();
            var lookuproutes = routeHeaders
                .ToLookup(x => x.ServiceId, x => x);

            foreach (var lookuproute in lookuproutes)
            {
                foreach (var routeHeader in lookuproutes[lookuproute.Key])
                {

                    var stoplist = routestops[routeHeader.RouteHeaderId];

                    result.Add(routeHeader.RouteHeaderId, GetOppositeDirections(stoplist, routestops).ToList());
                }
            }

            foreach (var sameDirection in result.Where(sameDirection => !sameDirection.Value.Any()))
            {
                sameDirection.Value.Add(sameDirection.Key);
            }

            return result;
        }

        /// <summary>
        /// Reverses the given stop sequence and returns the key of every group whose stops, in
        /// order, equal it. A route whose stop list reads the same backwards therefore matches
        /// itself.
        /// </summary>
        private static IEnumerable<int> GetOppositeDirections(IEnumerable<int> stops, IEnumerable<IGrouping<int, int>> routeHeaderStops)
        {
            var reverse = stops.ToList();
            reverse.Reverse();
            return routeHeaderStops
                .Where(routeHeaderStop => routeHeaderStop.ToList().SequenceEqual(reverse))
                .Select(routeHeaderStop => routeHeaderStop.Key)
                .ToList();
        }
    }
}
