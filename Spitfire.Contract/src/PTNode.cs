/*
 * Transit stop node with edges ordered by arrival time, per-trip entry arrays in Bus, and counts
 * that bound how much of each list is searched. FindBusEdgeIndex and FindBusIndex binary-search
 * those prefixes by arrival time. ShadowCopy shares Edges but gives every Bus entry a fresh copy,
 * so a search can mark entries without touching the original node.
 */
#region Imports

using System.Collections.Generic;
using System.Threading;
using Privora.IO.Contract.CIF.Lite;
using PointMap.Interfaces;
using System;
using System.Linq;

#endregion

namespace Spitfire.Contract
{
    [Serializable]
    public class PTNode : IShadowCopy<PTNode>
    {
        public int StopId = -1;
        public List<PTEdge> Edges = new List<PTEdge>();
        public List<PTPathFindingEntry[]> Bus = new List<PTPathFindingEntry[]>();
        public int BusEdgeCount = 0; //includes transports, frequency, walk other than stop bus
        public int NormalBusCount = 0; //other than transports, frequency, walk, etc bus
        public int MaxWalkBusCount = 1;
        public bool Met = false;

        /// <summary>
        /// Searches Edges[0..BusEdgeCount-1], which must be sorted ascending by
        /// ArrivalTimeToCurrentStop. An exact match returns any matching index. Otherwise it
        /// returns the last earlier edge, or the first later one when previousIndexOnNotFound is
        /// false. Example: arrivals 10, 20, 30 and target 25 end with start 2 and end 1, so it
        /// returns 1 or 2.
        /// </summary>
        public int FindBusEdgeIndex(int arrival, bool previousIndexOnNotFound = true, CancellationToken cancellationToken = new CancellationToken())
        {
            int start = 0, end = BusEdgeCount - 1;
            while (start <= end)
            {
                cancellationToken.ThrowIfCancellationRequested();
                int mid = (start + end) / 2;
                int midValArrivalTime = Edges[mid].ArrivalTimeToCurrentStop;
                if (midValArrivalTime == arrival)
                    return mid;

                if (midValArrivalTime < arrival)
                    start = mid + 1;
                else
                    end = mid - 1;
            }

            // Clamping means a target below every arrival still returns 0, and an empty list
            // returns 0 either way.
            if (end < 0)
                end = 0;
            // A target above every arrival gives start == count, which is pulled back to the last
            // index. Example: target 40 over 10, 20, 30 returns 2.
            if (start == BusEdgeCount && BusEdgeCount != 0)
                start = BusEdgeCount - 1;
            if (!previousIndexOnNotFound)
                return start;
            return end;
        }

        /// <summary>
        /// Same search over Bus[0..NormalBusCount-1], using the network arrival time of each trip's
        /// first entry. That order must be ascending.
        /// </summary>
        public int FindBusIndex(PTNetwork network, int arrival, bool previousIndexOnNotFound = true, CancellationToken cancellationToken = new CancellationToken())
        {
            int start = 0, end = NormalBusCount - 1;
            while (start <= end)
            {
                cancellationToken.ThrowIfCancellationRequested();
                int mid = (start + end) / 2;
                int midValArrivalTime = network.TripTimes[Bus[mid][0].TripTimeIndex].ArrivalTime;
                if (midValArrivalTime == arrival)
                    return mid;

                if (midValArrivalTime < arrival)
                    start = mid + 1;
                else
                    end = mid - 1;
            }

            if (end < 0)
                end = 0;
            if (start == NormalBusCount && NormalBusCount != 0)
                start = NormalBusCount - 1;
            if (!previousIndexOnNotFound)
                return start;
            return end;
        }

        /// <summary>
        /// Met is not copied, so the copy starts unmet.
        /// </summary>
        public PTNode ShadowCopy()
        {
            return new PTNode
            {
                StopId = StopId,
                Edges = Edges,
                BusEdgeCount = BusEdgeCount,
                NormalBusCount = NormalBusCount,
                Bus = BusShadowCopy(),
                MaxWalkBusCount = MaxWalkBusCount
            };
        }

        List<PTPathFindingEntry[]> BusShadowCopy()
        {
            List<PTPathFindingEntry[]> bus = new List<PTPathFindingEntry[]>(Bus.Count);
            for (int i = 0; i < Bus.Count; i++)
            {
                PTPathFindingEntry[] pbe = new PTPathFindingEntry[Bus[i].Length];
                for (int j = 0; j < Bus[i].Length; j++)
                {
                    pbe[j] = Bus[i][j].ShadowCopy();
                }
                bus.Add(pbe);
            }
            return bus;
        }
    }
}
