/*
 * Two subclasses of the shared base class fix the time direction for one kernel, RunRaptorKernel.
 * Raptor searches forward from an origin stop at a departure time toward a set of destination
 * stops. BackwardRaptor searches backward from a destination stop at an arrival time toward a set
 * of origin stops. Each subclass builds a direction-specific target pruner with an optional time
 * bound and overrides four hooks. The hooks decide whether minutes are added or subtracted, how a
 * trip is judged catchable, and which TripTime field counts as arrival or departure, so the kernel
 * can run the same steps in either direction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2;
using Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2.ResultHandlers;
using Spitfire.Engine.PublicTransportV2.ParrallelProcessing;
using Spitfire.Engine.PublicTransportV2.Raptor.Utils;
using Privora.IO.Contract.CIF.Lite;
using Stop = Privora.IO.Contract.CIF.Lite.Stop;

namespace Spitfire.Engine.PublicTransportV2.Raptor
{
    /// <summary>
    /// Forward-in-time variant: labels grow later as the search moves away from the origin.
    /// </summary>
    internal class Raptor : RaptorBase
    {

        internal Raptor(SharedContext context) : base(context)
        {
        }
        internal Raptor(TripsHandler trips, Dictionary<int, Dictionary<int, float>> walkingTimes) : base(trips, walkingTimes)
        {
        }

        /// <summary>
        /// With no maxJourneyTime the arrival cap stays at positive infinity, so the pruner never
        /// cuts on time. With maxJourneyTime 90 the cap is TimeUtils.AddMinutes(departureTime, 90).
        /// </summary>
        internal RaptorResult Query(Stop origin,
            List<Stop> destinations,
            float departureTime,
                int maxInterchange,
                int? maxJourneyTime = default,
                int? interchangePenalty = default,
                bool savePath = true,
                int? maxWaitingTime = default,
                CancellationToken cancellationToken = default)
        {

            var maxArrivalTime = float.PositiveInfinity;
            if (maxJourneyTime.HasValue)
                maxArrivalTime = TimeUtils.AddMinutes(departureTime, maxJourneyTime.Value);

            // The pruner receives every destination stop id together with the cap.
            var pruner = new TargetPrunerForward(destinations.Select(x => x.StopId), maxArrivalTime);
            return RunRaptorKernel(TimeDirection.Forward, origin.StopId, pruner, departureTime,
                maxInterchange, maxWaitingTime, interchangePenalty, savePath, cancellationToken);
        }

        protected override float AddSubMinutes(float currentArrivalTime, float minutes)
        {
            return TimeUtils.AddMinutes(currentArrivalTime, minutes);
        }

        /// <summary>
        /// A trip is boardable when the best time reached at the stop is no later than the trip's
        /// departure there; equal times count as catchable.
        /// </summary>
        protected override bool CanCatchEasterliesTrip(float bestPreviousArrivalTime, TripTime etStop)
        {
            return bestPreviousArrivalTime <= etStop.DepartureTime;
        }

        protected override int GetArrivalTime(TripTime tripTime)
        {
            return tripTime.ArrivalTime;
        }

        protected override int GetDepartureTime(TripTime tripTime)
        {
            return tripTime.DepartureTime;
        }
    }

    /// <summary>
    /// Backward-in-time variant: labels grow earlier as the search moves away from the destination.
    /// </summary>
    internal class BackwardRaptor : RaptorBase
        {
        internal BackwardRaptor(TripsHandler trips, Dictionary<int, Dictionary<int, float>> walkTimes) : base(trips, walkTimes)
        {
        }
        internal BackwardRaptor(SharedContext context) : base(context)
        {
        }

        /// <summary>
        /// The optional parameters come in a different order from Query: cancellationToken comes
        /// before savePath. Positional callers must follow this order.
        /// </summary>
        internal RaptorResult BackwardQuery(List<Stop> origins,
            Stop destination,
            float arrivalTime,
            int maxInterchange,
            int? maxJourneyTime = default,
            int? interchangePenalty = default,
            CancellationToken cancellationToken = default,
            bool savePath = true,
            int? maxWaitingTime = default)
        {
            // Negative infinity means no lower bound on departure when maxJourneyTime is null.
            var minDepartureTime = float.NegativeInfinity;
            if (maxJourneyTime.HasValue)
                minDepartureTime = TimeUtils.SubtractMinutes(arrivalTime, maxJourneyTime.Value);
            var pruner = new TargetPrunerBackward(origins.Select(x => x.StopId), minDepartureTime);
            return RunRaptorKernel(TimeDirection.Backward, destination.StopId, pruner,
                arrivalTime, maxInterchange, maxWaitingTime, interchangePenalty, savePath, cancellationToken);
        }

        protected override float AddSubMinutes(float currentArrivalTime, float minutes)
        {
            return TimeUtils.SubtractMinutes(currentArrivalTime, minutes);
        }

        /// <summary>
        /// Running backward, the label is the latest time the traveller must be at the stop, so a
        /// trip fits when it arrives there no later than that time.
        /// </summary>
        protected override bool CanCatchEasterliesTrip(float bestPreviousArrivalTime, TripTime etStop)
        {
            return bestPreviousArrivalTime >= etStop.ArrivalTime;
        }

        /// <summary>
        /// The getters are swapped, so the kernel's "arrival" here is the trip's departure, which
        /// matches the reversed direction of travel.
        /// </summary>
        protected override int GetArrivalTime(TripTime tripTime)
        {
            return tripTime.DepartureTime;
        }

        protected override int GetDepartureTime(TripTime tripTime)
        {
            return tripTime.ArrivalTime;
        }
    }
}
