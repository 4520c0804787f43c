/*
 * Records the journey legs of a round-based search, keeping one leg per arrival stop and round.
 * Callers can then look up the leg that reached a stop in a given round.
 */
using System;
using System.Collections.Generic;
using Spitfire.Contract;
using Spitfire.Contract.Model.Raptor;

namespace Spitfire.Engine.PublicTransportV2.ResultHandlers
{
    internal class PathAggregator
    {
        /// <summary>
        /// Tuple keys compare by value, so the same stop and round always hit the same entry.
        /// </summary>
        private readonly Dictionary<Tuple<int, int>, JourneyLeg> _journeyLegs;

        internal PathAggregator()
        {
            _journeyLegs = new Dictionary<Tuple<int, int>, JourneyLeg>();
        }

        /// <summary>
        /// Stores the leg under its arrival stop and round, replacing any earlier leg for that
        /// pair, so the last call wins.
        /// </summary>
        internal void AddJourneyLeg(JourneyType mode, int? routeID, int? tripHeaderID, int fromStop, int toStop, int round, float duration, float waitingTime, float stop1ArrivalTime, float stop2ArrivalTime, int fromStopIndex, int toStopIndex)
        {
            var journeyLeg = new JourneyLeg
            {
                TransportationMode = mode,
                RouteID = routeID,
                TripHeaderID = tripHeaderID,
                FromStop = fromStop,
                ToStop = toStop,
                Duration = duration,
                WaitingTime = waitingTime,
                Stop1ArrivalTime = stop1ArrivalTime,
                Stop2ArrivalTime = stop2ArrivalTime,
                Round = round,
                FromStopIndex = fromStopIndex,
                ToStopIndex = toStopIndex
            };

            _journeyLegs[Tuple.Create(toStop, round)] = journeyLeg;
        }

        /// <summary>
        /// Throws KeyNotFoundException when no leg reached stopID in round k, so check
        /// DoesLegExists first.
        /// </summary>
        internal JourneyLeg GetBestLeg(int stopID, int k)
        {
            return _journeyLegs[Tuple.Create(stopID, k)];
        }

        internal bool DoesLegExists(int stopID, int k)
        {
            return _journeyLegs.ContainsKey(Tuple.Create(stopID, k));
        }
    }
}
