/*
 * Holds one search label: the best and second-best cost to a destination, the parent node and
 * parent label it came from, and a met flag.
 */
using PointMap.Extensions;
using System;

#region Imports


#endregion

namespace Spitfire.Contract
{
    [Serializable]
    public class CostParentDestination
    {
        /// <summary>
        /// Both costs start at float.MaxValue, so any real cost compares lower until the
        /// constructor sets them.
        /// </summary>
        public float CostToNearestDestination = float.MaxValue;

        public int ParentId, DestinationId;
        
        public bool Met = false;

        public int CPDIdOfParent;
        
        public float SecondCostToNearestDestination = float.MaxValue;

        public CostParentDestination(float cost, int parent, int destination, int parentCPD, float secondCost)
        {
            CostToNearestDestination = cost;

            ParentId = parent;

            DestinationId = destination;

            CPDIdOfParent = parentCPD;

            SecondCostToNearestDestination = secondCost;
        }
    }
}
