using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privora.IO.Contract.CIF.Lite;
using Spitfire.Contract;
using Spitfire.Contract.Model.Raptor;
using Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2;
using Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2.ResultHandlers;
using Spitfire.Engine.PublicTransportV2.ParrallelProcessing;

namespace Spitfire.Engine.PublicTransportV2.Raptor
{
	/// <summary>
	/// Contains shared logic between Forward and Backward Raptor
	/// It includes run algorithm, traverse routes, and update with footpaths
	/// </summary>
	internal abstract class RaptorBase
	{
		/// <summary>
		/// Built once per instance and only read afterwards, so one handler can serve every round
		/// and every route scan of a query.
		/// </summary>
		private readonly RoutesHandler _routes;
		private readonly Dictionary<int, Dictionary<int, float>> _walkingTimes;

		/// <summary>
		/// Reuses the routes handler already built in the shared context instead of rebuilding it
		/// from the trips for every query run in parallel.
		/// </summary>
		internal RaptorBase(SharedContext context)
		{
			_routes = context._routesHandler;
			_walkingTimes = context._walkingTimes;
		}

		// --------------------------------------------
		// Constructor
		// --------------------------------------------
		/// <summary>
		/// Creates raptor object that contains shared logic of Forward and Backward Raptor
		/// </summary>
		/// <param name="trips">Trips and routes handler and calculator</param>
		/// <param name="walkingTimes">Walking times between stops</param>
		internal RaptorBase(TripsHandler trips, Dictionary<int, Dictionary<int, float>> walkingTimes)
		{
			_routes = new RoutesHandler(trips); // Prepare routes (per stops and per trips)
			_walkingTimes = walkingTimes;		    // Walking times between stops
		}
		// --------------------------------------------
		//	Methods
		// --------------------------------------------

		/// <summary>
		/// Take marked stops and selects all routes fom tram stops using having stop
		/// Function creates queue with first stop of route in trip having marked stop on it,
		/// and stop sequence id indicated position of start
		/// </summary>
		/// <param name="markedStops">Stops to scan from</param>
		/// <returns>List of routes idx and stops idx to scan from, so it returns queue of routes leaving the stop</returns>
		protected RaptorQueue AccumulateRoutes(HashSet<int> markedStops)
		{
			var q = new RaptorQueue();
			// Consumes the set passed in: on return markedStops is empty, so callers must not rely
			// on its contents afterwards.
			while (markedStops.Count > 0)
			{
				var markedStop = markedStops.First();
				var services = _routes.Serves(markedStop);
				foreach (var (routeIdx, firstStopPos) in services)
				{
					// The queue receives every route serving the stop together with the stop's
					// position on that route, so a route reached from several marked stops is
					// queued from each of them.
					q.Add(routeIdx, firstStopPos);
				}

				markedStops.Remove(markedStop);
			}

			return q;
		}

		/// <summary>
		/// Core of the Raptor algorithm
		/// </summary>
		/// <param name="timeDirection">Determines if Forward or Backward search is being executed</param>
		/// <param name="startStopId">Id of start stop</param>
		/// <param name="targetPruner">Encapsulated logic of target pruning, so it knows what targets it is searching against and if there is max time for arrival</param>
		/// <param name="startTime">Departure time of this search</param>
		/// <param name="maxInterchange">Maximal possible number of interchanges</param>
		/// <param name="maxWaitingTime">Maximal possible waiting time</param>
		/// <param name="interchangePenalty">Interchange penalty</param>
		/// <param name="savePath">Set true if we want to save path, else false (does not save path if we want only time, but do not want path)</param>
		/// <param name="cancellationToken">Token to stop calculation if symbolic cancel button is clicked</param>
		/// <returns>Returns Raptor result that contains best arrival times for each transit and footpath stop</returns>
		protected RaptorResult RunRaptorKernel(TimeDirection timeDirection, int startStopId, ITargetPruner targetPruner,
			float startTime, int maxInterchange, int? maxWaitingTime, int? interchangePenalty,
			bool savePath, CancellationToken cancellationToken)
		{
			var result = new PartialResult(savePath, timeDirection); // Raptor Result

			// Prepare initial marked stops (start stop and update with footpaths)
			result.SetBestArrival(startStopId, startTime, false);
			var markedStops = new HashSet<int> { startStopId };
			// Footpaths from the start stop are applied before round 1, so stops within walking
			// distance can board a trip in the first round just like the start stop.
			var markByFootpath = CheckFootPaths(new Dictionary<int, float> { { startStopId, startTime } },
				result, targetPruner);

			// Join stops marked initially and those reached by footpath
			markedStops = new HashSet<int>(markedStops.Union(markByFootpath));

			// Raptor is n = 1 .. k - 1 since RAPTORBackward is from k to 0 while Forward from 1 to k
			maxInterchange++;
			// If no round runs out of marked stops, the last round equals maxInterchange after the
			// increment, e.g. 2 interchanges give rounds 1..3.
			var lastRound = maxInterchange;

			for (var n = 1; n <= maxInterchange; n++)
			{
				cancellationToken.ThrowIfCancellationRequested();		 // zastav pokud dojde ke zruseni provedeni
				result.CurrentRound = n;						 // We are calculating next round
				// Must run before the route scan, so the boarding checks in TraverseRoutes read
				// the arrivals of the previous round rather than values being written in this one.
				result.CopyPrevious();			 // We will calculate new values, so we remember previous calculation values

				// Accumulate routes serving marked stops from previous round
				var q = AccumulateRoutes(markedStops);

				// Traverse each route
				var markedByTransit = TraverseRoutes(q, result, maxWaitingTime, interchangePenalty, targetPruner);

				// Look for transfers from newly marked stops by foot
				markByFootpath = CheckFootPaths(markedByTransit, result, targetPruner);
				// Prepare new marked stops
				markedStops =
					new HashSet<int>(markedByTransit.Keys.Union(markByFootpath));
				// No stop improved in this round, so further rounds cannot change anything; the
				// last round that produced results is n - 1.
				if (markedStops.Count == 0)
				{
					lastRound = n - 1;
					break;
				}
			}

			return new RaptorResult(result, lastRound);
		}

		// ---------------------------------------------------------------------------------------------------
		/// <summary>
		/// For each route it badge trip before the trip it rides and improves arrival for stops on that route.
		/// It can also set better departures for trips it boarded in current round (traverse route backwards).
		/// </summary>
		/// <param name="q">Queue with routes to traverse - each route has stop from which it departs - a trip in it boarded</param>
		/// <param name="result">Save updated arrivals to the ones currently being refined in this round</param>
		/// <param name="maxWaitingTime">Maximum waiting time (transfer arrival and next boarding departure) - any limitations</param>
		/// <param name="interchangePenalty">Additional penalty for every new trip after transfer - any penalty</param>
		/// <param name="targetPruner">Target pruner to determine if we can prune a branch or continue exploring</param>
		/// <returns>Stops improved on route</returns>
		protected Dictionary<int, float> TraverseRoutes(RaptorQueue q, PartialResult result, int? maxWaitingTime,
			int? interchangePenalty, ITargetPruner targetPruner)
		{
			var newMarkedStops = new Dictionary<int, float>(); // Stops improved on route

			// Go by all the routes in the queue
			foreach (var routeIdx in q.Items.Keys)
			{
				// Scanning starts at the stop position recorded in the queue for this route.
				var hopOnTripOrder = q.Items[routeIdx]; // The route is queued to be traversed from some trip/sequence position id
				List<TripTime> trip = null;             // Trip currently being ridden
				TripTime hopOnTrip = null;              // Hop on stop of the currently ridden trip riden
				var hopOnDepartureTime = float.NaN;     // Hop on departure time of the trip riden
				// Before the first boarding the trip is null, so the arrival part of the loop is
				// skipped until a trip has been chosen.
				var hopOnPosition = int.MaxValue;       // The min position id where was the trip boarded

				// Iterate from trip sequence/position id (stop idx)
				var routeStops = _routes.GetRouteStops(routeIdx);
				for (var stopSequenceId = hopOnTripOrder; stopSequenceId < routeStops.Length; stopSequenceId++)
				{
					// Is there a trip riden for the current route? (Is there a way how to get better using the route so far, or first (beginning) hop on was just done?)
					if (trip != null)
					{
						// Arrival at the current stop on the trip being ridden, checked against
						// the best public-transport arrival known for that stop.
						var t = trip[stopSequenceId];
						var stopId = t.StopId;
						var arrivalTime =  GetArrivalTime(t);

						// Prune if able
						if (targetPruner.CanBePruned(arrivalTime, result.GetBestPtArrivalTime(stopId)))
						{
							// The pruner is updated before the result, so later checks in this
							// round already see the new target arrival.
							targetPruner.UpdateTargetArrival(stopId, arrivalTime);
							result.SetBestArrival(stopId, arrivalTime, false);
							newMarkedStops[stopId] = arrivalTime; // save as a new marked stop
							// Transit legs are recorded as odd leg numbers (round 1 gives leg 1,
							// round 2 leg 3); walking legs recorded in CheckFootPaths use the
							// following even number.
							result.GetPathMem()?.AddJourneyLeg(PTMultipleDestinationDijkstra.ToJourneyType(t.VehicleType),
								routeIdx,
								t.TripHeaderId,
								hopOnTrip.StopId,
								stopId,
								result.CurrentRound * 2 - 1,
								TimeUtils.AbsDifferenceInMinutes(arrivalTime, GetDepartureTime(hopOnTrip)),
								hopOnDepartureTime,
								this.GetDepartureTime(hopOnTrip),
								arrivalTime,
								hopOnPosition,
								stopSequenceId);
						}

						// else won't help to improve (pruned)
					}

					// Stop where we are traversing - is it acceptable to hop on?
					var stopId1 = routeStops[stopSequenceId];

					// Accessible in previous round? (we know how to get there)
					if (!result.IsStopAccessibleInPreviousRound(stopId1))
					{
						// A stop that was not reached in the previous round cannot be boarded, but
						// the trip already being ridden still continues past it.
						continue;
					}

					// Yes - we can use the stop as departure stop -> is there a better trip we can get on?

					//If can board the trip with the best previous time of arrival to the stop, save departure (arrival time - waiting time)

					// Best previous time of arrival to the stop (we are trying to improve it)
					var previousBest = result.GetBestPreviousArrivalTime(stopId1);
					var departureBest = previousBest;

					// Add interchange penalty (if we are not in the first round - that has no penalty) and if there any penalty per interchange
					if (result.CurrentRound != 1 && interchangePenalty != null)
					{
						// The penalty is not added in round 1, so boarding from the start stop or
						// a stop reached by the first walk is never penalised.
						departureBest = AddSubMinutes(previousBest, interchangePenalty.Value);
					}

					// The route is searched again only if the traveller could reach this stop in
					// time for the current trip at this stop; this check decides whether an
					// earlier trip should be looked up.
					if (trip == null || CanCatchEasterliesTrip(departureBest, trip[stopSequenceId]))
					{
						// Find earliest trip - departureBest may be the time from previous trip (not interchange)
						// or the soonest departure after the arrival -> get on any trip (to keep comfort)
						var earliestTrip = _routes.EarliestTrip(routeIdx, stopSequenceId, departureBest);
						if (earliestTrip != null)
						{
							var bestTrip = earliestTrip[stopSequenceId];
							// Waiting time in minutes between the previous arrival at the stop and
							// the departure of the trip found, without the penalty.
							var newDepartureTime = TimeUtils.AbsDifferenceInMinutes(previousBest, GetDepartureTime(bestTrip));

							// If waiting time restriction is defined, check it
							if (newDepartureTime > maxWaitingTime)
							{
								// The waiting limit is applied in every round, and a null
								// maxWaitingTime makes the comparison false, so no limit is
								// applied then.
								continue;
							}

							// Boarding here replaces the trip in use, and later legs on this route
							// are recorded from this stop and this position.
							hopOnPosition = stopSequenceId;
							hopOnTrip = bestTrip;
							hopOnDepartureTime = newDepartureTime;
							trip = earliestTrip;
						}
					}
				}
			}

			return newMarkedStops;
		}


		// ---------------------------------------------------------------------------------------------------

		/// <summary>
		/// Applies footpaths from stops marked in previous round
		/// </summary>
		/// <param name="previousMarkedStops">Stops reachable in previous round (of the raptor algorithm)</param>
		/// <param name="result">Current best known arrivals</param>
		/// <param name="targetPruner">Target pruner - logic</param>
		/// <returns>Stops that were marked inside this function using footpaths - all reachable in this round of the raptor algorithm by walking</returns>
		protected List<int> CheckFootPaths(Dictionary<int, float> previousMarkedStops, PartialResult result, ITargetPruner targetPruner)
		{
			var markedStops = new List<int>(); // Stops to be reached just by footpaths related to stops marked in previous round

			// Apply footpaths for stops that were marked in previous round
			foreach (var stopId in previousMarkedStops.Keys.Where(_walkingTimes.ContainsKey))
			{
				// Apply footpaths for stop markedPrevStop
				var markedPrevTime = previousMarkedStops[stopId];
				// Each footpath leaves from a stop improved in this round and uses the arrival
				// time just reached there.
				foreach (var changeftStopId in _walkingTimes[stopId].Keys)
				{
					var footpathTime = _walkingTimes[stopId][changeftStopId];
					var newTimeIfNewMarked = AddSubMinutes(markedPrevTime, footpathTime);

					// Should we try to improve it (can it be better than what we have and is it within limit of time / max time or not)
					if (targetPruner.CanBePruned(newTimeIfNewMarked, result.GetBestArrivalTime(changeftStopId)))
					{
						targetPruner.UpdateTargetArrival(changeftStopId, newTimeIfNewMarked);
						result.SetBestArrival(changeftStopId, newTimeIfNewMarked, true);
						// The arrival is still stored for stop id zero, but it is never marked, so
						// no route is scanned from it.
						if (changeftStopId > 0) // Zero is uknown stopId
						{
							markedStops.Add(changeftStopId);
						}

						// Walking legs have no route or trip, zero waiting time and position -1.
						result.GetPathMem()?.AddJourneyLeg(JourneyType.Walk, null, null, stopId, changeftStopId,
							result.CurrentRound * 2, footpathTime, 0, markedPrevTime, newTimeIfNewMarked, -1, -1);
					}
				}
			}

			return markedStops;
		}

		/// <summary>
		/// Adds/subtract minutes to current arrival (or departure time)
		/// This is common function, in Forward Raptor we add time, in Backward Raptor we subtract
		/// </summary>
		/// <param name="currentArrivalTime">Current arrival (or departure if backward) time</param>
		/// <param name="minutes">Minutes to add/subtract</param>
		/// <returns>New evaluated (arrival) (or departure if backward) time</returns>
		protected abstract float AddSubMinutes(float currentArrivalTime, float minutes);
		/// <summary>
		/// Can we catch a trip by its departure time that trip trip, departures from the stop at minimum in Easterlies
		/// - Earliest arrival to this stop should be before departure of the trip in Forward order
		/// Can we catch the trip that arrives to the stop as soon as possible later than we leave the current trip?
		/// - Last departure from this trip should be after arrival of this best trip found so far in Backward order
		/// - Trip should arrive after we need to arrive in Backward order
		/// </summary>
		/// <param name="bestPreviousArrivalTime">In Forward Raptor it is the best previous arrival; in Backward Raptor it is the best previous departure</param>
		/// <param name="etStop">Next trip being analyzed</param>
		/// <returns>Logical result of comparison</returns>
		protected abstract bool CanCatchEasterliesTrip(float bestPreviousArrivalTime, TripTime etStop);
		/// <summary>
		/// Returns the trip's arrival time in the direction of the search, used as the time reached
		/// at a stop.
		/// </summary>
		protected abstract int GetArrivalTime(TripTime tripTime);
		/// <summary>
		/// Returns the trip's departure time in the direction of the search, used as the time of
		/// boarding.
		/// </summary>
		protected abstract int GetDepartureTime(TripTime tripTime);
	}
}
