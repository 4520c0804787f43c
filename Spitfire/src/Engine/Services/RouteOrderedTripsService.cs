/*
 * Splits trips into route groups whose trips visit the same stops in the same order and stay in
 * the same departure order at every stop. Trips are grouped by RouteHeaderId and then by a hash of
 * their stop-ID sequence. Each group is sorted by first departure, and any trip that departs some
 * stop earlier than the trip before it is moved into a one-trip group of its own. Every group gets
 * a new sequential ID starting at 1, and a second table maps each new ID back to its
 * RouteHeaderId.
 */
using Privora.IO.Contract.CIF.Lite;
using Spitfire.Contract.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Spitfire.Engine.Services
{
    class RouteOrderedTripsService : IRouteOrderedTripsService
    {
        private readonly IHashCodeGeneratorService _hashCodeGeneratorService;
        public RouteOrderedTripsService(IHashCodeGeneratorService hashCodeGeneratorService)
        {
            _hashCodeGeneratorService = hashCodeGeneratorService;
        }

        public OrderedRouteTripsOutput GetOrderedRouteTrips(IEnumerable<TripHeader> tripHeaders)
        {
            var sameSequenceRoutes = GroupTripHeaderBySameSequence(tripHeaders);
            return GetOrderedTrips(sameSequenceRoutes);
        }

        private OrderedRouteTripsOutput GetOrderedTrips(Dictionary<int, Dictionary<int, List<TripHeader>>> sameSequenceRoute)
        {
            var result = new Dictionary<int, List<TripHeader>>();
            var dummyTable = new Dictionary<int, int>(); /*containes OldRouteIds like {dummyId, routeId}*/
            var routeCounter = 1;
            foreach (var routeId in sameSequenceRoute.Keys)
            {
                var routesHash = sameSequenceRoute[routeId];
                foreach (var routeHashId in routesHash.Keys)
                {
                    var sameRouteSequenceTrips = routesHash[routeHashId];
                    // A group of one trip skips the check and is stored as it is.
                    if (sameRouteSequenceTrips.Count > 1)
                    {
                        // After sorting by first departure, checking adjacent pairs is enough. If
                        // each trip departs no stop earlier than the trip before it, the order
                        // holds across the whole group.
                        sameRouteSequenceTrips = routesHash[routeHashId].OrderBy(x => x.TripTimes[0].DepartureTime).ToList();/* order trips by earliest departure time*/
                        for (var j = 0; j < sameRouteSequenceTrips.Count - 1; j++)
                        {
                            var tripHeader1 = sameRouteSequenceTrips[j];
                            var tripHeader2 = sameRouteSequenceTrips[j + 1];
                            for (var i = 0; i < tripHeader1.TripTimes.Count; i++)
                            {
                                // Example: A departs at 480, 490, 500 and B at 485, 489, 505. At
                                // the second stop A's 490 exceeds B's 489, so B becomes its own
                                // route with the next counter value and is removed from the group.
                                if (tripHeader1.TripTimes[i].DepartureTime > tripHeader2.TripTimes[i].DepartureTime)
                                {
                                    result[routeCounter] = new List<TripHeader> { tripHeader2 };
                                    dummyTable[routeCounter] = routeId;
                                    routeCounter += 1;
                                    sameRouteSequenceTrips.RemoveAt(j + 1);
                                    // Stepping j back makes the next pass compare the same earlier
                                    // trip with the trip that followed the removed one.
                                    j -= 1;
                                    break;
                                }
                            }
                        }
                    }
                    // What remains of the group takes the next ID, so any trips split from it get
                    // lower IDs than the group.
                    result[routeCounter] = sameRouteSequenceTrips;
                    dummyTable[routeCounter] = routeId;
                    routeCounter += 1;
                }
            }
            return new OrderedRouteTripsOutput(result, dummyTable);
        }

        private Dictionary<int, Dictionary<int, List<TripHeader>>> GroupTripHeaderBySameSequence(IEnumerable<TripHeader> tripHeaders)
        {
            var hashLookup = new Dictionary<int, Dictionary<int, List<TripHeader>>>();
            var group = tripHeaders.GroupBy(x => x.RouteHeaderId);
            foreach (var groupedTripHeaders in group)
            {
                var routeId = groupedTripHeaders.Key;
                hashLookup[routeId] = new Dictionary<int, List<TripHeader>>();
                var tripHeaderArray = groupedTripHeaders.ToArray();
                // Only routes with several trips are hashed, and trips with no stop times are left
                // out.
                if (tripHeaderArray.Length > 1)
                {
                    foreach (var tripHeader in tripHeaderArray)
                    {
                        var stopIds = tripHeader.TripTimes.Select(x => x.StopId).ToArray();
                        if (stopIds.Length <= 0) continue;
                        var generatedHashCode = _hashCodeGeneratorService.GetHashCodeOrderDependent(stopIds);
                        // Trips whose stop sequences hash to the same value share one list.
                        if (!hashLookup[routeId].ContainsKey(generatedHashCode))
                            hashLookup[routeId].Add(generatedHashCode, new List<TripHeader>());
                        hashLookup[routeId][generatedHashCode].Add(tripHeader);
                    }
                }
                else if (tripHeaderArray.Length == 1 && tripHeaderArray[0].TripTimes.Any())
                {
                    // A single trip is keyed by its route ID instead of a hash. A lone trip with
                    // no stop times leaves the route with an empty inner dictionary, which yields
                    // no group later.
                    hashLookup[routeId].Add(routeId, new List<TripHeader> { tripHeaderArray[0] });
                }
            }
            return hashLookup;
        }
    }
}
