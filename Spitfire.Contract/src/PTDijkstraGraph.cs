/*
 * Holds the state of a public-transport Dijkstra search. It keeps a list of node records, maps
 * from stop and origin keys to node ids, cost tables between origins, stops, drop-off points and
 * destinations, and a heap. ShadowCopy builds a second graph with its own node list and id maps,
 * while the cost tables and parameters stay shared by reference between both graphs. Dispose
 * clears only the per-search parts. PTEdge records how a node was reached, by walking or by a
 * trip.
 */
using Spitfire.Contract;
using PointMap.Geometry;
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using static PointMap.Extra.Static.ObjectMethods;
using System.Data.SqlTypes;
using static PointMap.Extra.Static.GeometryExtension;
using PointMap.Interfaces;

namespace Spitfire.Contract
{
    [Serializable]
    public class PTDijkstraGraph : BaseDijkstraGraph<PTCalculationParams>, IShadowCopy<PTDijkstraGraph>, IDisposable
    {
        public List<PTNode> Node = new List<PTNode>();
        public Dictionary<int, int> NodeIdOfStop = new Dictionary<int, int>();
        public Dictionary<int, Dictionary<int, double>> OriginToStops { get; set; } 
        public Dictionary<int, Dictionary<int, double>> OriginToDRTDropOffPoints { get; set; } 
        public Dictionary<int, Dictionary<int, double>> OriginToDestinations { get; set; }
        public Dictionary<int, int> NodeIdOfOrigin = new Dictionary<int, int>();
        public Dictionary<int, Dictionary<int, double>> StopsToStops { get; set; } 
        public Dictionary<int, Dictionary<int, double>> DestinationsToStops { get; set; }
        public Dictionary<int, PrivoraPoint> Destinations;
        public MinHeapGeneric<Tuple<int, int, int>> Heap;
        public KeyValuePair<PrivoraPoint, List<PrivoraPoint>>[] LimiteNumberOfDestinationPerEachOrigin { get; set; }
        public Dictionary<int, HashSet<int>> DestinationsRelevantOrignsStops { get; set; }

        public PTDijkstraGraph ShadowCopy()
        {
            // Heap is null in the copy and Destinations is not assigned, so both start empty
            // there; edits to any table assigned below are seen by both graphs.
            return new PTDijkstraGraph
            {
                Heap = null,
                Node = ShadowCopyNode(),
                NodeIdOfStop = ShadowNodeIdDictionary(NodeIdOfStop),
                NodeIdOfOrigin = ShadowNodeIdDictionary(NodeIdOfOrigin),
                CalculationParams = CalculationParams,
                OriginToStops = OriginToStops,
                OriginToDRTDropOffPoints = OriginToDRTDropOffPoints,
                OriginToDestinations = OriginToDestinations,
                StopsToStops = StopsToStops,
                DestinationsToStops = DestinationsToStops,
                LimiteNumberOfDestinationPerEachOrigin = LimiteNumberOfDestinationPerEachOrigin,
                DestinationsRelevantOrignsStops = DestinationsRelevantOrignsStops
            };
        }

        private List<PTNode> ShadowCopyNode()
        {
            // Presetting the capacity to the source count avoids regrowth while filling the list.
            List<PTNode> newNodes = new List<PTNode>(Node.Count);
            Node.ForEach(node => 
            {
                // Each node is replaced by the result of its own ShadowCopy, keeping the same
                // order and count.
                newNodes.Add(node.ShadowCopy());
            });

            return newNodes;
        }

        private Dictionary<int, int> ShadowNodeIdDictionary(Dictionary<int, int> nodeIdDictionary)
        {
            // The copy constructor gives a separate dictionary, and since keys and values are
            // ints, adding or removing entries never affects the source.
            return new Dictionary<int, int>(nodeIdDictionary);
        }

        public void Dispose()
        {
            // Cost tables, parameters and Destinations are left untouched, since ShadowCopy may
            // share them with other graphs.
            Heap = null;
            Node = new List<PTNode>();
            NodeIdOfStop = new Dictionary<int, int>();
            NodeIdOfOrigin = new Dictionary<int, int>();
        }
    }

    [Serializable]
    public class PTEdge : IShadowCopy<PTEdge>
    {
        /// <summary>
        /// MaxValue and -1 act as "not set" markers for a fresh edge.
        /// </summary>
        public double WalkCost = double.MaxValue;
        public int TripHeaderId = -1;
        public int PreviousNodeId = -1;
        public bool IsWalk;
        public int DepartureTimeFromPrevStop = int.MaxValue;
        public int ArrivalTimeToCurrentStop = int.MaxValue;
        public int TripCost { get {
                // With departure 3600 and arrival 4200 this gives 600; if either side is still
                // MaxValue, the result is MaxValue.
                if(DepartureTimeFromPrevStop != int.MaxValue && ArrivalTimeToCurrentStop != int.MaxValue)
                    return ArrivalTimeToCurrentStop - DepartureTimeFromPrevStop; 
                return int.MaxValue;
            } }

        public PTEdge ShadowCopy()
        {
            // TripCost is computed, so only the six stored fields need copying, all of them value
            // types.
            return new PTEdge
            {
                IsWalk = IsWalk,
                WalkCost = WalkCost,
                TripHeaderId = TripHeaderId,
                PreviousNodeId = PreviousNodeId,
                DepartureTimeFromPrevStop = DepartureTimeFromPrevStop,
                ArrivalTimeToCurrentStop = ArrivalTimeToCurrentStop
            };
        }
    }
}
