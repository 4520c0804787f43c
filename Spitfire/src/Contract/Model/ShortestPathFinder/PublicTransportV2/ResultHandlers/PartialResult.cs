using Spitfire.Engine.PublicTransportV2.ResultHandlers;
using System.Collections.Generic;

namespace Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2.ResultHandlers
{
    /// <summary>
    ///     Represents a class that holds results after each iteration of round based calculation.
    /// </summary>
    internal class PartialResult
    {
        /// <summary>
        ///     Each key represents stop ID and each value is walking time to or from that stop,
        ///     depending on type of calculation.
        /// </summary>
        private Dictionary<int, (float, bool)> _bestArrival;

        /// <summary>
        /// Holds only arrivals set with isDirectWalk false, so it records the best arrival reached
        /// by transit.
        /// </summary>
        private Dictionary<int, (float, bool)> _bestPTArrival;

        /// <summary>
        ///     Used to store results and to copy to previous round.
        /// </summary>
        private Dictionary<int, (float, bool)> _bestCurrent;

        /// <summary>
        /// Replaced wholesale by CopyPrevious. It holds only stops improved in the last finished
        /// round.
        /// </summary>
        private Dictionary<int, (float, bool)> _bestPrevious;

        private readonly PathAggregator _pathMem;

        /// <summary>
        ///     Represents the predefined value which indicates that the time is not updated yet.
        /// </summary>
        private readonly float _defaultInfinity;

        /// <summary>
        ///     Used in routing aggregation and multiple OD calculation.
        /// </summary>
        /// <param name="savePath">
        ///     Determines whether you are want to save path or not.
        /// </param>
        /// <param name="timeDirection">
        ///     Calculation direction \ time direction.
        /// </param>
        internal PartialResult(bool savePath, TimeDirection timeDirection)
        {
            // In a backward search later times are better, so the "not reached" value is negative
            // infinity instead of positive.
            _defaultInfinity = timeDirection == TimeDirection.Backward ? float.NegativeInfinity : float.PositiveInfinity;
            _bestArrival = new Dictionary<int, (float, bool)>();
            _bestCurrent = new Dictionary<int, (float, bool)>();
            _bestPrevious = new Dictionary<int, (float, bool)>();
            _bestPTArrival = new Dictionary<int, (float, bool)>();

            if (savePath)
            {
                // Stays null when savePath is false. GetPathMem then returns null, and path
                // reconstruction depends on it.
                _pathMem = new PathAggregator();
            }
        }

        internal int CurrentRound { get; set; }

        /// <summary>
        ///     Copies the best results from current round to previous round.
        ///     Resets the current results.
        /// </summary>
        internal void CopyPrevious()
        {
            // Hands over the reference without copying. A fresh current dictionary follows, so the
            // previous round is never mutated by later writes.
            _bestPrevious = _bestCurrent;

            _bestCurrent = new Dictionary<int, (float, bool)>();
        }

        /// <summary>
        ///     Gets best arrival time at given stop.
        /// </summary>
        /// <param name="stopId">
        ///     Stop for which to get best result.
        /// </param>
        /// <returns>
        /// </returns>
        internal float GetBestArrivalTime(int stopId)
        {
            if (!_bestArrival.TryGetValue(stopId, out var arrivalTime))
            {
                return _defaultInfinity;
            }
            return arrivalTime.Item1;
        }

        internal float GetBestPtArrivalTime(int stopId)
        {
            if (!_bestPTArrival.TryGetValue(stopId, out var arrivalTime))
            {
                return _defaultInfinity;
            }
            return arrivalTime.Item1;
        }

        /// <summary>
        ///     Gets best arrival time at given stop from previous round.
        /// </summary>
        /// <param name="stopId">
        ///     Stop for which to get best result.
        /// </param>
        /// <returns>
        /// </returns>
        internal float GetBestPreviousArrivalTime(int stopId)
        {
            // Throws KeyNotFoundException for a stop not reached last round. Call
            // IsStopAccessibleInPreviousRound first.
            return _bestPrevious[stopId].Item1;
        }

        /// <summary>
        ///     Gets whether the stop is reached within the previous round or not.
        /// </summary>
        /// <param name="stopId">
        ///     Stop for which to check if reached.
        /// </param>
        /// <returns>
        /// </returns>
        internal bool IsStopAccessibleInPreviousRound(int stopId)
        {
            return _bestPrevious.ContainsKey(stopId);
        }

        internal bool IsAccessible(int stopId)
        {
            return _bestArrival.ContainsKey(stopId);
        }

        /// <summary>
        ///     Sets the arrival time to stop.
        /// </summary>
        /// <param name="stopId">
        ///     Stop ID for which to set arrival time.
        /// </param>
        /// <param name="arrivalTime">
        ///     Arrival time at which to set at stop.
        /// </param>
        internal void SetBestArrival(int stopId, float arrivalTime, bool isDirectWalk)
        {
            // Writes both the overall best and this round's entry, so the stop is marked as
            // improved in the current round.
            _bestArrival[stopId] = _bestCurrent[stopId] = (arrivalTime, isDirectWalk);

            if (!isDirectWalk)
            {
                _bestPTArrival[stopId] = _bestArrival[stopId];
            }
        }

        internal PathAggregator GetPathMem()
        {
            return _pathMem;
        }
    }
} 
