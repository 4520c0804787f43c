/*
 * Defines serializable graph data: EdgeValue holds two costs and, optionally, a speed direction
 * and road link id. MDDNode keeps int-keyed edge and restriction lists plus temporary
 * counterparts, and can copy restriction pairs with one end renamed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spitfire.Contract
{
    [Serializable]
    public class EdgeValue
    {
        public float SecondCost { get; private set; }
        public float Cost { get; private set; }
        public SpeedDirection SpeedSide { get; private set; }
        public string RoadLinkId { get; private set; }

        /// <summary>
        /// With this constructor, SpeedSide keeps its default value and RoadLinkId stays null.
        /// </summary>
        public EdgeValue(float cost, float secondCost)
        {
            this.Cost = cost;
            this.SecondCost = secondCost;
        }

        public EdgeValue(float cost, float secondCost, SpeedDirection speedSide, string roadLinkId)
        {
            this.Cost = cost;
            this.SecondCost = secondCost;
            this.SpeedSide = speedSide;
            this.RoadLinkId = roadLinkId;
        }


    }

    [Serializable]
    public class MDDNode : PointMap.Interfaces.IShadowCopy<MDDNode>
    {
        public List<KeyValuePair<int, EdgeValue>> Edges = new List<KeyValuePair<int, EdgeValue>>();
        public List<KeyValuePair<int, int>> Restrictions = new List<KeyValuePair<int, int>>(1);
        public List<KeyValuePair<int, EdgeValue>> TempEdge = new List<KeyValuePair<int, EdgeValue>>();
        public List<KeyValuePair<int, int>> TempRestrictions = new List<KeyValuePair<int, int>>(1);
        public List<CostParentDestination> TempCPD = new List<CostParentDestination>(1);

        public void AddNewRestrictionFrom(int previousRestricedNodeId, int newRestrictedNodeId)
        {
            // Existing pairs are kept, and each pair whose Value matches gains a copy with the new
            // Value; for example, [(3,5)] with (5,9) becomes [(3,5),(3,9)]. ToList collects the
            // matches first, because adding to a List while enumerating it throws.
            this.Restrictions.AddRange(this.Restrictions.Where(restriction => restriction.Value == previousRestricedNodeId).Select(restriction => new KeyValuePair<int, int>(restriction.Key, newRestrictedNodeId)).ToList());
        }

        public void AddNewRestrictionTo(int previousRestricedNodeId, int newRestrictedNodeId)
        {
            // Works like AddNewRestrictionFrom, but matches on and replaces the Key.
            this.Restrictions.AddRange(this.Restrictions.Where(restriction => restriction.Key == previousRestricedNodeId).Select(restriction => new KeyValuePair<int, int>(newRestrictedNodeId, restriction.Value)).ToList());
        }

        public MDDNode ShadowCopy()
        {
            // Only the list references are copied, so changes made through either node show in
            // both.
            return new MDDNode() { Edges = this.Edges, Restrictions = this.Restrictions, TempEdge = this.TempEdge, TempRestrictions = this.TempRestrictions, TempCPD = this.TempCPD };
        }
    }

    
}
