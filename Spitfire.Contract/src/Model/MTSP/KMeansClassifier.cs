/*
 * Assigns each node to the nearest of NumberOfSalesmen randomly picked nodes, once, in the
 * constructor; Classify only returns a copy of that assignment.
 */
using System;
using System.Collections.Generic;

namespace Spitfire.Contract.Model.MTSP
{
    [System.Obsolete("Multiple Traveling Salesman Problem is not supported in Spitfire anymore")]
    public class KMeansClassifier
    {
        public Parameters Param;
        private readonly List<int> _cluster;
        private readonly List<int> _means;
        #region constructor
        public KMeansClassifier(Parameters param)
        {
            Param = param;
            // Math.Max keeps the list size from going negative when NumberOfNodes is negative.
            _cluster = new List<int>(new int[Math.Max(0, param.NumberOfNodes)]);
            var rnd = new Random();
            int n = param.NumberOfSalesmen;
            List<int> listremoveitems = new List<int>();
            for (int i = 0; i < n; i++)
            {
                // The picks are independent, so a node can be chosen twice. The later copy then
                // never wins, because ties keep the lower index.
                listremoveitems.Add(rnd.Next(param.NumberOfNodes));
            }
            _means = listremoveitems;
            FindMeans();
            
        }
        #endregion

        #region functions
        /// <summary>
        /// Returns the position in nodes, not a node id, of the entry with the lowest Param.Cost to
        /// the node. An empty list gives -1.
        /// </summary>
        private int FindNearestCenterIndex(int nodeId, List<int> nodes)
        {
            double bestDistance = -1;
            int bestIndex = -1;
            for (int i = 0; i < nodes.Count; i++)
            {
                double distance = Param.Cost(nodes[i],nodeId);
                if (bestIndex == -1 || distance < bestDistance)
                {
                    bestDistance = distance;
                    bestIndex = i;
                }   
            }
            return bestIndex;
        }

        // find closest mean to each node
        private void FindMeans()
        {
            for (int i=0;i<Param.NumberOfNodes;i++)
            {
                _cluster[i] = FindNearestCenterIndex(i, _means);
            }
        }

        public List<int> Classify()
        {
            return new List<int>(_cluster);
        }
        #endregion
        
    }
}
