/*
 * Holds one route's ordered stop IDs and, after SetAsMaster, a master stop sequence that other
 * routes can be merged into. MasterStops is a doubly linked list kept in a List. Element 0 is a
 * header whose StopId is the node count, Next the tail index and Previous the head index. Nodes
 * sit at indices 1 to count in creation order, with -1 meaning no link. Route order comes from
 * following Next from the head, while the counting and search helpers scan by index.
 * IsSameRouteWith decides whether two routes qualify for merging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PointMap;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class Route : BaseRoute
    {
        public List<MasterStop> MasterStops;

        public List<int> StopsId;
        /// <summary>
        /// Only AddStopId keeps this in step with StopsId. Items added to the public list directly
        /// are invisible to GetStopsId, the neighbour getters, IsRepeatedStop and merging.
        /// </summary>
        private int _stopsLen;

        public Route()
        {
            _stopsLen = 0;
            RouteHeaderSequence = -1;
            StopsId = new List<int>();
            // Null until SetAsMaster; every master method reads MasterStops[0] and throws before
            // then.
            MasterStops = null;
        }

        public bool HasMerged { get; set; }
        public int HeaderId { get; set; }
        public int MasterHeaderId { get; set; }
        public string JourneyId { get; set; }
        public int DirectionId { get; set; }
        public string ServiceNumber { get; set; }
        public string OperatorId { get; set; }
        public int RouteHeaderSequence { get; set; }

        /// <summary>
        /// Both IDs default to 0, so a new Route counts as master until they are set.
        /// </summary>
        public bool IsMaster()
        {
            return HeaderId == MasterHeaderId;
        }
        public bool HasStopId(int id)
        {
            return StopsId.Any(sId => sId == id);
        }
        public int StopIdCounter(int id)
        {
            return StopsId.Count(sId => sId == id);
        }
        /// <summary>
        /// Scans nodes by index rather than by link, so link order does not affect the count.
        /// </summary>
        public int StopIdInMasterCounter(int id)
        {
            var c = 0;
            for (var i = 1; i <= MasterStops[0].StopId; i++)
            {
                if (MasterStops[i].StopId == id)
                {
                    c++;
                }
            }
            return c;
        }
        public void AddStopId(int id)
        {
            StopsId.Add(id);
            _stopsLen++;
        }
        /// <summary>
        /// Out-of-range positions give -1 instead of throwing; callers test for &gt; 0 to tell a
        /// real neighbour from none.
        /// </summary>
        public int GetStopsId(int i)
        {
            return i >= _stopsLen ? -1 : StopsId[i];
        }
        public int GetPreviousStopsId(int i)
        {
            return i - 1 > _stopsLen || i - 1 < 0 ? -1 : StopsId[i - 1];
        }
        public int GetNextStopsId(int i)
        {
            return i + 1 >= _stopsLen ? -1 : StopsId[i + 1];
        }
        /// <summary>
        /// Rebuilds the master from StopsId, dropping only immediate repeats: stops 5, 7, 7, 9 give
        /// nodes 5, 7, 9 at indices 1 to 3, with head 1 and tail 3.
        /// </summary>
        public void SetAsMaster()
        {
            MasterStops = new List<MasterStop>
            {
                new MasterStop {StopId = 0, Previous = -1, Next = -1}
            };
            foreach (var stop in StopsId)
            {
                AddIntoMasterAtTheEnd(stop);
            }
        }
        public void AddIntoMasterAtTheEnd(int stopid)
        {
            // Skips a stop equal to the tail, the last node by link.
            if (MasterStops[0].StopId > 0 && stopid == MasterStops[MasterStops[0].Next].StopId)
            {
                return;
            }
            // The incremented count is the new node's index, because List.Add puts it right after
            // the last element.
            MasterStops[0].StopId++;
            var stop = new MasterStop
            {
                StopId = stopid,
                Previous = MasterStops[0].Next,
                Next = -1
            };
            if (MasterStops[0].Next > 0)
            {
                MasterStops[MasterStops[0].Next].Next = MasterStops[0].StopId;
            }
            MasterStops[0].Next = MasterStops[0].StopId;
            // The head is set only for the first node; later appends leave it unchanged.
            MasterStops[0].Previous = MasterStops[0].Previous == -1 ? MasterStops[0].StopId : MasterStops[0].Previous;
            MasterStops.Add(stop);
        }
        /// <summary>
        /// beforethis must be a node index from 1 to count. Nothing is added when the stop equals
        /// that node or the node linked before it, so no two linked neighbours hold the same stop.
        /// </summary>
        public void AddIntoMasterBefore(int stopid, int beforethis)
        {
            if (stopid == MasterStops[beforethis].StopId)
            {
                return;
            }
            if (MasterStops[beforethis].Previous > 0 && stopid == MasterStops[MasterStops[beforethis].Previous].StopId)
            {
                return;
            }
            MasterStops[0].StopId++;
            var stop = new MasterStop
            {
                StopId = stopid,
                Previous = MasterStops[beforethis].Previous,
                Next = beforethis
            };
            // Inserting before the head makes the new node the head.
            if (MasterStops[0].Previous == beforethis)
            {
                MasterStops[0].Previous = MasterStops[0].StopId;
            }
            if (MasterStops[beforethis].Previous > 0)
            {
                MasterStops[MasterStops[beforethis].Previous].Next = MasterStops[0].StopId;
            }
            MasterStops[beforethis].Previous = MasterStops[0].StopId;
            MasterStops.Add(stop);
        }
        /// <summary>
        /// An afterthis at or above the count, meaning the most recently created node, is handled
        /// by appending at the tail. Otherwise the stop is skipped when it equals that node or its
        /// linked successor, and if afterthis is the tail the new node becomes the tail.
        /// </summary>
        public void AddIntoMasterAfter(int stopid, int afterthis)
        {
            if (afterthis >= MasterStops[0].StopId)
            {
                AddIntoMasterAtTheEnd(stopid);
                return;
            }
            if (stopid == MasterStops[afterthis].StopId)
            {
                return;
            }
            if (MasterStops[afterthis].Next <= MasterStops[0].StopId && (MasterStops[afterthis].Next > 0 && stopid == MasterStops[MasterStops[afterthis].Next].StopId))
            {
                return;
            }
            MasterStops[0].StopId++;
            var stop = new MasterStop
            {
                StopId = stopid,
                Previous = afterthis,
                Next = MasterStops[afterthis].Next
            };
            if (MasterStops[0].Next == afterthis)
            {
                MasterStops[0].Next = MasterStops[0].StopId;
            }
            if (MasterStops[afterthis].Next > 0)
            {
                MasterStops[MasterStops[afterthis].Next].Previous = MasterStops[0].StopId;
            }
            MasterStops[afterthis].Next = MasterStops[0].StopId;
            MasterStops.Add(stop);
        }
        /// <summary>
        /// Skips a stop already in the master at least as often as in r. Otherwise it goes after
        /// the master copy of r's previous stop, else before the copy of r's next stop, else at the
        /// tail, using the earliest-created copy. Example: master 5, 7, 9 and r 5, 8, 9: 8 follows
        /// 5 at node 1, so it becomes node 4 and the links read 5, 8, 7, 9.
        /// </summary>
        public void AddIntoMasterOnTheRightPlace(Route r, int index)
        {
            if (r.StopIdCounter(r.GetStopsId(index)) <= StopIdInMasterCounter(r.GetStopsId(index)))
            {
                return;
            }
            if (r.GetPreviousStopsId(index) > 0 && MasterHasStopId(r.GetPreviousStopsId(index)))
            {
                AddIntoMasterAfter(r.GetStopsId(index), GetStopIndexInMaster(r.GetPreviousStopsId(index)));
                return;
            }
            if (r.GetNextStopsId(index) > 0 && MasterHasStopId(r.GetNextStopsId(index)))
            {
                AddIntoMasterBefore(r.GetStopsId(index), GetStopIndexInMaster(r.GetNextStopsId(index)));
                return;
            }
            AddIntoMasterAtTheEnd(r.GetStopsId(index));
        }
        /// <summary>
        /// Requires SetAsMaster on this route first. r's stops are placed one at a time in r's
        /// order, so each placement can anchor the next.
        /// </summary>
        public void MergedRouteWithMaster(Route r)
        {
            for (var i = 0; i < r._stopsLen; i++)
            {
                AddIntoMasterOnTheRightPlace(r, i);
            }
        }
        /// <summary>
        /// True once id occurs a second time among the first _stopsLen stops.
        /// </summary>
        public bool IsRepeatedStop(int id)
        {
            var c = 0;
            for (var i = 0; i < _stopsLen; i++)
            {
                if (StopsId[i] != id)
                {
                    continue;
                }
                c++;
                if (c > 1)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Routes match only with equal service number, direction and operator, at least one shared
        /// stop, and no pair rejected by HasInvalidLine.
        /// </summary>
        public bool IsSameRouteWith(Route route)
        {
            if (ServiceNumber != route.ServiceNumber)
            {
                return false;
            }
            if (DirectionId != route.DirectionId)
            {
                return false;
            }
            if (OperatorId != route.OperatorId)
            {
                return false;
            }
            if (!HasOneSameStop(route))
            {
                return false;
            }
            if (HasInvalidLine(route))
            {
                return false;
            }
            return true;
        }
        private bool HasOneSameStop(Route route)
        {
            for (var i = 0; i < _stopsLen; i++)
            {
                if (route.HasStopId(GetStopsId(i)))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True when secondStop is directly followed by firstStop somewhere in this route.
        /// </summary>
        private bool HasReverseLine(int firstStop, int secondStop)
        {
            for (var i = 1; i < _stopsLen; i++)
            {
                if (StopsId[i - 1] == secondStop && StopsId[i] == firstStop)
                {
                    return true;
                }
            }
            return false;
        }
        private bool HasReverseLineAnywhere(int firstStop, int secondStop)
        {
            return false;
        }
        /// <summary>
        /// Flags a consecutive pair a, b of this route when the route also runs b straight to a and
        /// the other route never does. Example: this route 1, 2, 3, 2, 1 has 1, 2 and also 2, 1, so
        /// another route 1, 2, 3 is rejected.
        /// </summary>
        private bool HasInvalidLine(Route route)
        {
            for (var i = 0; i < _stopsLen - 1; i++)
            {
                if (HasReverseLine(StopsId[i], StopsId[i + 1]) && !route.HasReverseLine(StopsId[i], StopsId[i + 1]))
                {
                    return true;
                }
                if (route.HasReverseLineAnywhere(StopsId[i], StopsId[i + 1]))
                {
                    return true;
                }
            }
            return false;
        }
        private bool MasterHasStopId(int id)
        {
            for (var i = 1; i <= MasterStops[0].StopId; i++)
            {
                if (MasterStops[i].StopId == id)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the earliest-created node holding the stop, or -1; callers check MasterHasStopId
        /// first.
        /// </summary>
        private int GetStopIndexInMaster(int stopid)
        {
            for (var i = 1; i <= MasterStops[0].StopId; i++)
            {
                if (MasterStops[i].StopId == stopid)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
