/*
 * Builds lookups from the trip handler's route table: each route's stop sequence, and for each
 * stop the routes serving it with the stop's position on each. Serves and GetRouteStops answer
 * stop and route queries. EarliestTrip finds a trip to board on a route at a given stop position,
 * scanning trips in list order, forward or backward in time according to the trip handler's
 * direction. The stop sequences are built before the servings, which read them.
 */
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract.CIF.Lite;

namespace Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2
{
    internal class RoutesHandler
    {
        private readonly TripsHandler _tripsHandler;
        private readonly IReadOnlyDictionary<int, List<TripHeader>> _routes;
        private readonly IReadOnlyDictionary<int, int[]> _routesStops;
        private readonly Dictionary<int, List<(int routeId, int offset)>> _servings;

        internal RoutesHandler(TripsHandler tripsHandler)
        {
            _tripsHandler = tripsHandler;

            _routes = _tripsHandler.AugmentRoute.NewRoutes;

            _routesStops = CollectRouteStops();

            _servings = GetStopsServings();
        }

        internal Dictionary<int, List<(int routeId, int offset)>> GetStopsServings()
        {
            var servings = new Dictionary<int, List<(int routeId, int offset)>>();

            foreach (var routeId in _routes.Keys)
            {
                var stops = _routesStops[routeId];

                for (var i = 0; i < stops.Length; i++)
                {
                    var stop = stops[i];

                    if (!servings.ContainsKey(stop))
                    {
                        servings.Add(stop, new List<(int routeId, int offset)>());
                    }

                    // A stop visited twice on one route gets two entries, one per offset.
                    servings[stop].Add((routeId, i));
                }
            }

            return servings;
        }

        internal IEnumerable<(int routeId, int offset)> Serves(int stopId)
        {
            // A stop served by no route yields an empty sequence rather than throwing.
            return _servings.TryGetValue(stopId, out var t) ? t : Enumerable.Empty<(int routeId, int offset)>();
        }

        internal int[] GetRouteStops(int routeId) => _routesStops[routeId];

        internal List<TripTime> EarliestTrip(int routeId, int offset, float arrivalTime)
        {
            return _tripsHandler.TimeDirection == TimeDirection.Forward
                ? EarliestForwardTrip(routeId, offset, arrivalTime)
                : EarliestBackwardTrip(routeId, offset, arrivalTime);
        }

        private List<TripTime> EarliestForwardTrip(int routeID, int offset, float arrivalTime)
        {
            foreach (var item in _routes[routeID])
            {
                // Returns the first trip in list order whose departure at this stop is at or after
                // the given time, so it is the earliest only if the route's trips are in time
                // order; null means no trip qualifies.
                if (item.TripTimes[offset].DepartureTime >= arrivalTime)
                {
                    return item.TripTimes;
                }
            }

            return null;
        }

        private List<TripTime> EarliestBackwardTrip(int routeID, int offset, float departureTime)
        {
            foreach (var item in _routes[routeID])
            {
                if (item.TripTimes[offset].ArrivalTime <= departureTime)
                {
                    return item.TripTimes;
                }
            }

            return null;
        }

        private IReadOnlyDictionary<int, int[]> CollectRouteStops()
        {
            var indexedRouteStops = new Dictionary<int, int[]>();

            foreach (var routeId in _routes.Keys)
            {
                // The first trip's stops stand for the whole route, so an offset indexes every
                // trip of the route by this same order.
                indexedRouteStops[routeId] =
                    _routes[routeId][0].TripTimes.Select(x => x.StopId).ToArray();
            }

            return indexedRouteStops;
        }
    }
}
