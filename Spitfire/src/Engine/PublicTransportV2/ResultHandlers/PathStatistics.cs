/*
 * Sums travel time per journey type across the itineraries of one journey.
 */
using System.Collections.Generic;
using Spitfire.Contract;

namespace Spitfire.Engine.PublicTransportV2.ResultHandlers
{
    internal class PathStatistics
    {
        private readonly Dictionary<JourneyType, float> _statistics = new Dictionary<JourneyType, float>();

        /// <summary>
        /// The first time for a type starts its total, and later calls add to it.
        /// </summary>
        internal void AddItinerary(JourneyType journeyType, float time)
        {
            if (_statistics.ContainsKey(journeyType)) { _statistics[journeyType] += time; return; }
            _statistics[journeyType] = time;

            return;
        }

        /// <summary>
        /// Returns the internal dictionary itself, so later AddItinerary calls still change it.
        /// </summary>
        internal Dictionary<JourneyType, float> EndJourney()
        {
            return _statistics;
        }
    }
}
