/*
 * Holds trips by header ID with their stop times attached, along with the route-ordered trip table
 * built from them, in the search's time direction. The constructor attaches the times and builds
 * the route table. For a backward search it then reverses every trip's times and every route's
 * trip list in place, so later code indexes stops and trips in reversed order. Progress is
 * reported at 0, 30 and 80 percent along the way. SubTrip and the indexer read these lists as they
 * are held here.
 */
using System.Linq;
using Spitfire.Contract.Model.Raptor;
using System.Collections.Generic;
using Privora.IO.Contract.CIF.Lite;
using Spitfire.Contract.Interfaces;
using Spitfire.Engine.Services;

namespace Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2
{
    internal class TripsHandler
    {
        private readonly RaptorProgressEventHandler _raptorProgress;

        internal TripsHandler(List<TripHeader> tripHeaders, List<TripTime> tripTimesList,
            TimeDirection timeDirection, RaptorProgressEventHandler raptorProgress = null)
        {
            _raptorProgress = raptorProgress;

            _raptorProgress?.Invoke(new RaptorProgressEventArgs(RaptorStagesEnum.PreProcessing, 0));

            var hashCodeGeneratorService = new HashCodeGeneratorService();
            var routeOrderedTripsService = new RouteOrderedTripsService(hashCodeGeneratorService);

            TimeDirection = timeDirection;
            
            TripHeadersDictionary = ToTripSequence(tripHeaders, tripTimesList);

            _raptorProgress?.Invoke(new RaptorProgressEventArgs(RaptorStagesEnum.PreProcessing, 30));

            AugmentRoute = routeOrderedTripsService.GetOrderedRouteTrips(TripHeadersDictionary.Values);

            _raptorProgress?.Invoke(new RaptorProgressEventArgs(RaptorStagesEnum.PreProcessing, 80));

            // Must run after AugmentRoute is set, since it reverses the route lists as well.
            PrepareTripsForBackwardTiming();
        }

        public OrderedRouteTripsOutput AugmentRoute { get; set; }
        public TimeDirection TimeDirection { get; }
        public IReadOnlyDictionary<int, TripHeader> TripHeadersDictionary { get; }

        private Dictionary<int, TripHeader> ToTripSequence(List<TripHeader> tripHeaders, List<TripTime> tripTimes)
        {
            // ToDictionary throws on duplicate header IDs, and the indexer below throws for times
            // whose header ID has no header.
            var tempTrips = tripHeaders.ToDictionary(x => x.TripHeaderId);

            foreach (var group in tripTimes.GroupBy(x => x.TripHeaderId))
            {
                // GroupBy keeps input order within each group, so each trip's times stay in the
                // order given.
                tempTrips[group.Key].TripTimes = group.ToList();
            }
            return tempTrips;
        }
        internal List<TripTime> this[int index] => TripHeadersDictionary[index].TripTimes;

        /// <summary>
        /// Leg stop indexes refer to the trip times as held here, already reversed for a backward
        /// search. Backward legs have FromStopIndex after ToStopIndex, so the slice is taken forward
        /// and reversed: from 5 to 2 takes indexes 2 to 5, then reverses them.
        /// </summary>
        internal IEnumerable<TripTime> SubTrip(JourneyLeg leg)
        {
            var trip = TripHeadersDictionary[leg.TripHeaderID.Value];

            if (TimeDirection == TimeDirection.Forward)
            {
                // Forward legs run upward from FromStopIndex: from 1 to 3 skips 1 and takes 3.
                var length = leg.ToStopIndex - leg.FromStopIndex + 1;
                return trip.TripTimes.Skip(leg.FromStopIndex).Take(length);
            }
            else
            {
                var length = (leg.FromStopIndex - leg.ToStopIndex + 1);

                return trip.TripTimes.Skip(leg.ToStopIndex).Take(length).Reverse();
            }
        }

        private void PrepareTripsForBackwardTiming()
        {
            if (TimeDirection == TimeDirection.Backward)
            {
                foreach (var itemKey in TripHeadersDictionary.Keys)
                {
                    TripHeadersDictionary[itemKey].TripTimes.Reverse();
                }

                var routeTrips = AugmentRoute;

                foreach (var itemkey in routeTrips.NewRoutes.Keys)
                {
                    // After this, EarliestBackwardTrip scans each route's trips in reversed order.
                    AugmentRoute.NewRoutes[itemkey].Reverse();
                }
            }
        }
    }
}
