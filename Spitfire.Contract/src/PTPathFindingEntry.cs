/*
 * Search label for one trip entry at a stop. It holds a cost, a parent link, edge and trip time
 * indexes, walk-bus flags and interchange counts. Each field starts at -1, MaxValue or false until
 * a search sets it.
 */
using System;
using PointMap.Interfaces;

namespace Spitfire.Contract
{
    [Serializable]
    public class PTPathFindingEntry : IShadowCopy<PTPathFindingEntry>
    {
        public bool Met = false;
        public double CostToNearestDestination = double.MaxValue;
        public int ParentId = -1;
        public int EntryNo = -1;
        public int EdgeId = -1;
        public int TripTimeIndex = -1;
        public int DestinationId = -1; //DestinationId is valid only on ParentId==DestinationId && EntryNo==-1 (this means it is a destination)
        public bool SelectedByWalk = true;
        public bool IsWalkBus = false;
        public double WalkBusPresence = -1;
        public bool WalkBusPresenceSet = false; //when true, cannot change WalkBusPresence. Just for debugging, no real functionality
        public int StopHoppingCounter = 0;

        public int AvailableInterchanges = -1;
        public int ParentAvailableInterchanges = -1;

        //Pass destination's entry
        public bool IsDestStop => ParentId != -1 && ParentId == DestinationId && EntryNo == -1;

        
        /// <summary>
        /// Copies every field except AvailableInterchanges and ParentAvailableInterchanges, which
        /// start at -1 again in the copy.
        /// </summary>
        public PTPathFindingEntry ShadowCopy()
        {
            return new PTPathFindingEntry
            {
                Met = Met,
                CostToNearestDestination = CostToNearestDestination,
                ParentId = ParentId,
                EntryNo = EntryNo,
                EdgeId = EdgeId,
                TripTimeIndex = TripTimeIndex,
                DestinationId = DestinationId,
                SelectedByWalk = SelectedByWalk,
                IsWalkBus = IsWalkBus,
                WalkBusPresence = WalkBusPresence,
                WalkBusPresenceSet = WalkBusPresenceSet,
                StopHoppingCounter = StopHoppingCounter
            };
        }
    }
}
