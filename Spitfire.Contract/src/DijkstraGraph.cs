/*
 * Road search graph that links coordinates, node ids, origins and destinations, and holds the
 * per-node search state in Nodes and NodesCPDIds. ShadowCopy builds a new graph that shares every
 * lookup map, the parameters and that search state by reference. It gives the copy only its own
 * empty BoundedMetNodeIndices, so copies read the same maps while keeping separate lists of
 * bounded met nodes.
 */
#region Imports

using System.Collections.Generic;
using PointMap.Geometry;
using System;
using PointMap.Interfaces;

#endregion



namespace Spitfire.Contract
{
    [Serializable]
    public class DijkstraGraph : BaseDijkstraGraph<RoadCalculationParams>, IShadowCopy<DijkstraGraph>
    {
        public Dictionary<int, MDDNode> Nodes = new Dictionary<int, MDDNode>(); //Key: The NodeIndex of the destination, Value: The MDDNode into which the search is progressing.


        public HashSet<int> NodesCPDIds = new HashSet<int>(); //Set of Ids of the CostParentDestinations that have reached this Node, or create MDDNode if it doesn't exist

        
        /// <summary>
        /// Keyed by a pair of coordinate values, so only positions with exactly equal doubles map
        /// to the same node.
        /// </summary>
        public Dictionary<KeyValuePair<double, double>, int> PositionToNodeId = new Dictionary<KeyValuePair<double, double>, int>();
        
        public Dictionary<int, int> OriginToNodeId = new Dictionary<int, int>();
        
        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public Dictionary<int, KeyValuePair<double, double>> NodeIdToCoordination;

        public List<PrivoraPoint> Origins;

        public Dictionary<int, PrivoraPoint> NodeIdToDestination = new Dictionary<int, PrivoraPoint>();

        
        public Dictionary<KeyValuePair<double, double>, List<int>> PointToFeature = new Dictionary<KeyValuePair<double, double>, List<int>>();
        
        public List<PrivoraPoint> Destinations;
        
        public bool IsReverse;

        public List<int> BoundedMetNodeIndices = new List<int>();

        /// <summary>
        /// Nodes and NodesCPDIds are shared, so search changes made through one copy are visible in
        /// the other.
        /// </summary>
        public DijkstraGraph ShadowCopy()
        {
            return new DijkstraGraph
            {
                PositionToNodeId = PositionToNodeId,
                OriginToNodeId = OriginToNodeId,
                NodeIdToCoordination = NodeIdToCoordination,
                NodeIdToDestination = NodeIdToDestination,
                BoundedMetNodeIndices = new List<int>(),
                CalculationParams = CalculationParams,
                Origins = Origins,
                Destinations = Destinations,
                IsReverse = IsReverse,
                Nodes = Nodes,     
                NodesCPDIds = NodesCPDIds,
                PointToFeature = PointToFeature                
            };
        }
    }
}
