/*
 * Immutable carrier for two read-only dictionaries: lists of trip headers keyed by an int, and an
 * int-to-int map. The constructor stores the given references as they are, without copying or null
 * checks.
 */
using System.Collections.Generic;
using Privora.IO.Contract.CIF.Lite;

namespace Spitfire.Contract.Interfaces
{
    public readonly struct OrderedRouteTripsOutput
    {
        public OrderedRouteTripsOutput(
            IReadOnlyDictionary<int, List<TripHeader>> newRoutes,
            IReadOnlyDictionary<int, int> routeHeaderIdConverter)
        {
            NewRoutes = newRoutes;
            RouteHeaderIdConverter = routeHeaderIdConverter;
        }
        public IReadOnlyDictionary<int, List<TripHeader>> NewRoutes { get; }
        public IReadOnlyDictionary<int, int> RouteHeaderIdConverter { get; }
    }
}
