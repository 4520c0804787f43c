/*
 * Turns a finished round-based search into journeys. RaptorResult keeps the PartialResult, the
 * round at which the search stopped and that result's PathAggregator, then rebuilds an
 * origin-to-target leg list by following stored best legs back through descending round indices.
 * FindFirstOccurance picks the starting index, the forward or backward rebuild follows predecessor
 * stops, and the waiting-time helpers shift walk legs so that waits sit before transit legs.
 * GetOdPath packs the legs into an ExtendedODPathItem, while GetJourneyTime, TotalTime and
 * GetBestArrival read best arrival times straight from the PartialResult.
 */
using Spitfire.Contract;
using Spitfire.Contract.Model.Raptor;
using Spitfire.Engine.PublicTransportV2.ResultHandlers;
using System.Collections.Generic;
using System;
using static Spitfire.Engine.PublicTransportV2.ResultHandlers.PathAggregator;

namespace Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2.ResultHandlers
{
    /// <summary>
    ///     Represents the RAPTOR result holder, it wraps the complete process and used mainly to check whether is origin
    /// 		reachable by destination or not.
    /// </summary>
    internal class RaptorResult
	{
        private readonly PartialResult _unprocessedResult;

        /// <summary>
        /// Highest round reached. Path indices are searched from twice this value down to zero, and
        /// a value of zero selects a shortcut in FindFirstOccurance.
        /// </summary>
        private readonly int _terminationRound;

        /// <summary>
        /// Taken from the PartialResult, which leaves it null when built without path saving; the
        /// reconstruction methods dereference it, so they need a result created with savePath true.
        /// </summary>
        private readonly PathAggregator _pathAggregator;

		internal RaptorResult(PartialResult unprocessedResult, int terminationRound)
        {
            _unprocessedResult = unprocessedResult;

            _terminationRound = terminationRound;

            _pathAggregator = _unprocessedResult.GetPathMem();
		}

        internal List<JourneyLeg> ReconstructPath(int originStopID, int targetStopID)
        {
            // The index at which the target's final leg was recorded. A negative value means the
            // target has no usable leg, and the caller gets null.
            int lastRoundID = FindFirstOccurance(targetStopID);
            if (lastRoundID < 0)
            {
                return null;
            }

            var bestPath = new List<JourneyLeg>();

            var currentID = targetStopID;

            // Indices with no leg ending at the current stop are skipped, so the chain can jump
            // several indices between legs; each leg found moves the search to its FromStop.
            for (int roundID = lastRoundID; roundID >= 0; roundID--)
            {
                if (_pathAggregator.DoesLegExists(currentID, roundID))
                {
                    JourneyLeg bestLeg = _pathAggregator.GetBestLeg(currentID, roundID);
                    
                    //Important to clone because we are going to modify times.
                    var leg = new JourneyLeg()
                    {
                        FromStop = bestLeg.FromStop,
                        ToStop = bestLeg.ToStop,
                        Stop1ArrivalTime = bestLeg.Stop1ArrivalTime,
                        Stop2ArrivalTime = bestLeg.Stop2ArrivalTime,
                        FromStopIndex = bestLeg.FromStopIndex,
                        ToStopIndex = bestLeg.ToStopIndex,
                        WaitingTime = bestLeg.WaitingTime,
                        Duration = bestLeg.Duration,
                        RouteID = bestLeg.RouteID,
                        TransportationMode = bestLeg.TransportationMode,
                        TripHeaderID = bestLeg.TripHeaderID,
                        Round = bestLeg.Round
                    };
                    
                    bestPath.Add(leg);
                    currentID = leg.FromStop;

                    // Stopping here keeps any leg stored for the origin at a lower index from
                    // being appended.
                    if (currentID == originStopID)
                    { break; }
                }
            }

            //Handle the street leg.
            RemoveWaitingTimeFromFirstWalk(bestPath, TimeDirection.Forward);

            // Legs were collected target-first, so the walk adjustment above worked on the last
            // element, the origin's access walk; reversing afterwards gives the origin-to-target
            // order that GetOdPath reads.
            bestPath.Reverse();
            return bestPath;
        }

        /// <summary>
        ///     Returns the total journey time.
        /// </summary>
        /// <param name="originStopID">
        ///     Origin stop ID.
        /// </param>
        /// <param name="targetStopID">
        ///     Target stop ID.
        /// </param>
        /// <returns>
        /// </returns>
        internal float GetJourneyTime(int originStopID, int targetStopID)
        {
            // A stop that was never reached contributes the PartialResult's infinity for the
            // search direction rather than a real time.
            return TimeUtils.AbsDifferenceInMinutes(GetBestArrival(originStopID), GetBestArrival(targetStopID));
        }

        internal ExtendedODPathItem GetOdPath(int originId, int destinationId, int ignoreValue, TimeDirection timeDirection)
        {
            // Both rebuilds return legs in travel order, so index 0 holds the departure and the
            // last element holds the arrival.
            List<JourneyLeg> pathResult = timeDirection == TimeDirection.Forward ? ReconstructPath(originId, destinationId) : ReconstructBackwardPath(originId, destinationId);

            if (pathResult == null)
            {
                // Only the ignore value is set when no path exists.
                return new ExtendedODPathItem(ignoreValue);
            }

            // Example: a first leg leaving at 08:10 and a last leg arriving at 08:47 give 37
            // minutes. A one-leg path is labelled WalkWithoutWaiting, and anything longer is
            // labelled Full.
            return new ExtendedODPathItem(ignoreValue)
            {
                BestDepartureTime = TimeUtils.Round(pathResult[0].Stop1ArrivalTime),
                BestArrivalTime = TimeUtils.Round(pathResult[pathResult.Count - 1].Stop2ArrivalTime),
                TotalJourneyTime = (float)Math.Round(TimeUtils.DifferenceInMinutes(pathResult[pathResult.Count - 1].Stop2ArrivalTime, pathResult[0].Stop1ArrivalTime), 2),
                JourneyLegs = pathResult,
                BreakDown = pathResult.Count == 1 ? JourneyBreakDown.WalkWithoutWaiting : JourneyBreakDown.Full
            };

        }

        /// <summary>
        ///     Finds first occurance of specified ID in results.
        /// </summary>
        /// <param name="ID">
        ///     ID to find.
        /// </param>
        /// <returns>
        /// </returns>
        private int FindFirstOccurance(int ID)
        {
            //Special case, round equals zero we return only if has something in pathmem.
            if (_terminationRound == 0)
            {
                // With no rounds run, only index 0 of the path memory can hold a leg, and
                // accessibility in the PartialResult is not consulted.
                if (!_pathAggregator.DoesLegExists(ID, 0))
                { return -1; }

                return 0;
            }

            // A stop without a best arrival is treated as unreached, so the descending scan is
            // skipped.
            if (!_unprocessedResult.IsAccessible(ID))
            {
                return -1;
            }

            // Scans from the top index down. If index i-1 has no leg, i is returned when it has
            // one. If both hold legs with the same FromStop and Stop2ArrivalTime, index i only
            // repeats i-1 and the scan moves on. Example: identical legs at 4 and 3 with a
            // different one at 2 return 3.
            for (int i = _terminationRound * 2; i >= 0; i--)
            {
                if (!_pathAggregator.DoesLegExists(ID, i - 1))
                {
                    if (_pathAggregator.DoesLegExists(ID, i))
                        return i;

                    continue;
                }

                if (_pathAggregator.DoesLegExists(ID, i))
                {
                    JourneyLeg legAtRoundMinusOne = _pathAggregator.GetBestLeg(ID, i - 1);
                    JourneyLeg legAtRound = _pathAggregator.GetBestLeg(ID, i);

                    if (legAtRound.FromStop != legAtRoundMinusOne.FromStop || legAtRound.Stop2ArrivalTime != legAtRoundMinusOne.Stop2ArrivalTime)
                    {
                        return i;
                    }
                }
            }

            // Reached when the scan finds no qualifying index.
            return -1;
        }

        internal List<JourneyLeg> ReconstructBackwardPath(int originStopID, int targetStopID)
        {
            // The backward rebuild starts at the origin. Stored legs point from the target's side,
            // so the chain follows each leg's FromStop toward the target.
            int lastRoundID = FindFirstOccurance(originStopID);
            if (lastRoundID < 0)
            {
                return null;
            }

            var bestPath = new List<JourneyLeg>();

            var currentID = originStopID;

            for (int roundID = lastRoundID; roundID >= 0; roundID--)
            {
                if (_pathAggregator.DoesLegExists(currentID, roundID))
                {
                    JourneyLeg bestLeg = _pathAggregator.GetBestLeg(currentID, roundID);

                    //Important to clone because we are going to modify times.
                    var leg = new JourneyLeg()
                    {
                        FromStop = bestLeg.ToStop,
                        ToStop = bestLeg.FromStop,
                        FromStopIndex = bestLeg.ToStopIndex,
                        ToStopIndex = bestLeg.FromStopIndex,
                        Stop1ArrivalTime = bestLeg.Stop2ArrivalTime,
                        Stop2ArrivalTime = bestLeg.Stop1ArrivalTime,
                        WaitingTime = bestLeg.WaitingTime,
                        Duration = bestLeg.Duration,
                        RouteID = bestLeg.RouteID,
                        TransportationMode = bestLeg.TransportationMode,
                        TripHeaderID = bestLeg.TripHeaderID,
                        Round = bestLeg.Round
                    };

                    // Swapping stops, indices and the two times makes each clone read in travel
                    // direction, so this list is already origin-first and needs no reversal.
                    bestPath.Add(leg);
                    currentID = leg.ToStop;

                    if (currentID == targetStopID)
                    { break; }
                }
            }

            //Handle the street leg.
            RemoveWaitingTimeFromFirstWalk(bestPath, TimeDirection.Backward);
            // Once the final walk has absorbed the preceding leg's wait, that leg's wait is zero,
            // so this pass leaves the final walk untouched.
            MoveWaitingTimeInBackwardPath(bestPath);

            return bestPath;
        }

        private void MoveWaitingTimeInBackwardPath(List<JourneyLeg> path)
        {
            // Runs from the end, so a wait moved onto a later leg is not revisited in this pass.
            for (int i = path.Count - 1; i >= 0; i--)
            {
                JourneyLeg thisLeg = path[i];
                if (thisLeg.WaitingTime != 0)
                {
                    // Each walk between this leg and the next transit leg is shifted earlier by
                    // the wait, and the first transit leg takes the wait as its WaitingTime.
                    // Example: a 6-minute wait before a 09:00–09:04 walk makes the walk
                    // 08:54–08:58 and puts 6 minutes on the following bus. If no transit leg
                    // follows, the walks shift but the wait stays here.
                    for (int j = i + 1; j < path.Count; j++)
                    {
                        JourneyLeg prevLeg = path[j];

                        if (prevLeg.TransportationMode != JourneyType.Walk)
                        {
                            prevLeg.WaitingTime = thisLeg.WaitingTime;
                            thisLeg.WaitingTime = 0;
                            break;
                        }

                        prevLeg.Stop1ArrivalTime = TimeUtils.SubtractMinutes(prevLeg.Stop1ArrivalTime, thisLeg.WaitingTime);
                        prevLeg.Stop2ArrivalTime = TimeUtils.SubtractMinutes(prevLeg.Stop2ArrivalTime, thisLeg.WaitingTime);
                    }
                }
            }
        }

        private void RemoveWaitingTimeFromFirstWalk(IReadOnlyList<JourneyLeg> path, TimeDirection timeDirection)
        {
            // An empty or one-leg path has no leg before the street leg, so nothing changes.
            if (path.Count < 2)
            {
                return;
            }

            // Callers pass a list whose last element is the access walk in forward order, since
            // that list is still target-first, and the final walk in backward order.
            JourneyLeg streetLeg = path[path.Count - 1];
            JourneyLeg ptLeg = path[path.Count - 2];

            // Forward example: a walk at 08:00–08:05 followed by a 10-minute wait becomes
            // 08:10–08:15 with no wait. In the backward direction the times move earlier by the
            // wait instead.
            if (streetLeg.TransportationMode == JourneyType.Walk)
            {
                streetLeg.Stop1ArrivalTime = timeDirection == TimeDirection.Forward ?
                    TimeUtils.AddMinutes(streetLeg.Stop1ArrivalTime, ptLeg.WaitingTime) : TimeUtils.SubtractMinutes(streetLeg.Stop1ArrivalTime, ptLeg.WaitingTime);
                streetLeg.Stop2ArrivalTime = timeDirection == TimeDirection.Forward ?
                    TimeUtils.AddMinutes(streetLeg.Stop2ArrivalTime, ptLeg.WaitingTime) : TimeUtils.SubtractMinutes(streetLeg.Stop2ArrivalTime, ptLeg.WaitingTime);
                ptLeg.WaitingTime = 0;
            }
        }

        /// <summary>
        ///     Finds the whole journey time from source to target.
        /// </summary>
        /// <param name="sourceID">
        ///     Source stop ID.
        /// </param>
        /// <param name="targetID">
        ///     Target stop ID.
        /// </param>
        /// <returns>
        /// </returns>
        internal float TotalTime(int sourceID, int targetID)
        {
            float endTime = GetBestArrival(targetID);

            // Gives the same minute gap as GetJourneyTime, including the infinity case for
            // unreached stops.
            return Math.Abs(TimeUtils.AbsDifferenceInMinutes(GetBestArrival(sourceID), endTime));
        }

        internal float GetBestArrival(int stopID)
        {
            // Unreached stops return positive infinity for forward searches and negative infinity
            // for backward ones.
            return _unprocessedResult.GetBestArrivalTime(stopID);
        }
    }
} 
