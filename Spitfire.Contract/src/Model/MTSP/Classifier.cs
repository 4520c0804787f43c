/*
 * Splits the nodes into one cluster per salesman, gives each cluster a car, and then improves the
 * split by local search. The constructor places one seed per salesman at evenly spaced target
 * angles around node 0 and assigns every node to its nearest seed. It then matches clusters ranked
 * by total weight to cars ranked by capacity, and replaces the seeds with medoids. Classify
 * repeatedly applies the single node move that scores best, weighing distance gain against a
 * capacity term from WeightChange, until no move helps. MoveNode keeps the shared lists _cluster,
 * _wForCluster and _clusterCenter consistent after each move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PointMap.Geometry;

namespace Spitfire.Contract.Model.MTSP
{
    [System.Obsolete("Multiple Traveling Salesman Problem is not supported in Spitfire anymore")]
    public class Classifier
    {
        public Parameters Param;
        /// <summary>
        /// Cluster id for each node, indexed by node. Node 0 is assigned in the constructor but
        /// Classify never moves it.
        /// </summary>
        private readonly List<int> _cluster;
        /// <summary>
        /// Node indices of the centers, indexed by cluster id: seeds during construction, medoids
        /// afterwards.
        /// </summary>
        private readonly List<int> _clusterCenter;
        /// <summary>
        /// Total node weight per cluster, kept in step with _cluster by MoveNode.
        /// </summary>
        private readonly List<double> _wForCluster;
        /// <summary>
        /// Index into Param.Cars for each cluster, fixed once in the constructor.
        /// </summary>
        public readonly List<int> CarIdForCluster;
        private readonly double _wbest;
        public Classifier(Parameters param)
        {
            Param = param;
            _cluster = new List<int>();
            _clusterCenter = new List<int>();
            _wForCluster = Enumerable.Repeat(0,Param.NumberOfSalesmen).Select(i => (double) i).ToList();
            _wbest = param.SumOfWeight() / Param.NumberOfSalesmen; // limit of weight for each cluster
            // pick initial cluster centers spread by angle around the depot

            var candidatesInitialCenters = Enumerable.Range(1, Param.NumberOfNodes - 1).ToList();
            // Candidates are nodes 1 to NumberOfNodes-1, so node 0 is never a seed, and removing
            // each chosen node keeps the seeds distinct. Integer division sets the target angles;
            // for example, 7 salesmen give 0, 51, 102, 154 and so on.
            for (int i = 0; i < Param.NumberOfSalesmen; i++)
            {
                int angle = i * 360 / Param.NumberOfSalesmen;

                int prelimCenter = SelectPriliminaryCenter(angle, candidatesInitialCenters);
                _clusterCenter.Add(prelimCenter);    
                candidatesInitialCenters.Remove(prelimCenter);
            }

            // maintain the cluster node this node is initially assigned to
            for (int i=0;i<Param.NumberOfNodes;i++)
            {
                int bestIndex = ClosestCenter(i); // find the closest initial center to node i
                _cluster.Add(bestIndex);
                _wForCluster[bestIndex] += Param.Weight(i);
            }

            // create ordered the capacity of cars ids
            var sortedCarCapacity =
                Param.Cars.Select(c => c.LoadCapacity).Select((w,i) => new KeyValuePair<double,int>(w,i)).OrderBy(x => x.Key)
                    .Select(x => x.Value).ToArray();

            // Cluster ids ordered by ascending weight, to line up with the car indices ordered by
            // ascending capacity. Example: weights [50,10,30] and capacities [100,40,70] give car
            // order [1,2,0] and cluster order [1,2,0], so cluster 0, the heaviest, gets car 0,
            // cluster 1 gets car 1 and cluster 2 gets car 2. The lookup below needs at least
            // NumberOfSalesmen cars.
            var sortedWList = _wForCluster.Select((w,i) => new KeyValuePair<double, int>(w, i)).OrderBy(x => x.Key)
                .Select(x => x.Value).ToList();

            CarIdForCluster = new List<int>();
            for (int i = 0; i < param.NumberOfSalesmen; i++)
            {
                // Holds the car whose rank in capacity order equals the rank of cluster i in the
                // weight order, matching lightest clusters to smallest cars by rank.
                CarIdForCluster.Add(sortedCarCapacity[sortedWList.FindIndex(x => x == i)]);
            }

            // Seeds are replaced by medoids of the initial clusters. This must come after _cluster
            // is filled, because ClusterCenter reads it.
            _clusterCenter.Clear();
            for (int i = 0; i < Param.NumberOfSalesmen; i++)
            {
                _clusterCenter.Add(ClusterCenter(i));
            }

        }

        /// <summary>
        /// Returns the cluster id (a position in _clusterCenter), not a node index, of the center
        /// with the lowest Param.Cost to the node. Ties keep the lower id, and an empty center list
        /// gives -1.
        /// </summary>
        public int ClosestCenter(int nodeIndex)
        {
            int bestIndex = -1;
            double bestDistance = -1;
            for (int i = 0; i < _clusterCenter.Count; i++)
            {
                if (i == 0 || bestDistance > Param.Cost(_clusterCenter[i], nodeIndex))
                {
                    bestIndex = i;
                    bestDistance = Param.Cost(_clusterCenter[i], nodeIndex);
                }
            }
            return bestIndex;
        }

        /// <summary>
        /// Compares the angle Param.Angle gives for the candidate against point 0 with the target
        /// angle. The score runs from 1 at an exact match down to 0 once the gap reaches one sector
        /// of 360/NumberOfSalesmen. Example with 4 salesmen: the sector is 90, and a gap of 45
        /// gives (90-45)²/90² = 0.25.
        /// </summary>
        public double AngleScore(PrivoraPoint candidate,double angle)
        {
            PrivoraPoint depot = Param.GetPrivoraPoint(0);
            double angleInGraph = Param.Angle(new KeyValuePair<double,double>(candidate.XCoord,candidate.YCoord),new KeyValuePair<double,double>(depot.XCoord,depot.YCoord),true);
            double distAngles = 360.0/Param.NumberOfSalesmen;
            double diff = Math.Abs(angle - angleInGraph);
            // Clamping the gap to one sector keeps the score from going negative.
            diff = diff > distAngles ? distAngles : diff;
            diff = distAngles - diff;
            diff *= diff;
            return (diff / distAngles / distAngles);
        }

        /// <summary>
        /// Favors nodes that are both near the target angle and far from node 0, because the angle
        /// score is multiplied by Cost(0, node). The first node with the top score wins, and an
        /// empty list gives -1.
        /// </summary>
        public int SelectPriliminaryCenter(double angle, List<int> candidateIndices)
        {
            double bestScore = -1;
            int bestIndex = -1;
            foreach (int node in candidateIndices)
            {
                double currentScore = AngleScore(Param.GetPrivoraPoint(node), angle) * Param.Cost(0, node);
                if (currentScore > bestScore)
                {
                    bestScore = currentScore;
                    bestIndex = node;
                }
            }
            return bestIndex;
        }

        /// <summary>
        /// Greedy best-improvement search: each pass scores moving every node except node 0 to
        /// every other cluster, then applies only the single best move.
        /// </summary>
        public List<int> Classify()
        {
            int lastMovedNode = -1;
            while (true)
            {
                // The default (0,0) stays the result when no move is scored, as happens with one
                // salesman, which ends the loop at once.
                KeyValuePair<double,double> bestScore = new KeyValuePair<double, double>();
                int bestIndex = -1, bestCluster = -1;
                bool isFirst = true;
                for (int i = 1; i < Param.NumberOfNodes; i++)
                {
                        for (int j = 0; j < Param.NumberOfSalesmen; j++)
                        {
                            if (_cluster[i] == j)
                                continue;
                            var score = ScoreOfMove(i, j);
                            // isFirst makes the first scored move the baseline, so a later move
                            // replaces it only when ScoreCompare finds it strictly better.
                            if (isFirst || ScoreCompare(score, bestScore) > 0 || bestIndex == -1)
                            {
                                isFirst = false;
                                bestScore = score;
                                bestIndex = i;
                                bestCluster = j;
                            }
                        }
                }
                // Stops once the best move brings no improvement, or when the same node would move
                // twice in a row, which prevents it bouncing between two clusters forever.
                if (ScoreCompare(bestScore, new KeyValuePair<double,double>(0,0)) <= 0 || bestIndex == lastMovedNode)
                    break;
                lastMovedNode = bestIndex;
                MoveNode(bestIndex,bestCluster);
            }

            // Returns a copy, so callers cannot change the classifier's state through it.
            return new List<int>(_cluster);
        }

        /// <summary>
        /// The assignment changes before the centers are recomputed, because ClusterCenter reads
        /// _cluster. The medoids of both the source and the target cluster can shift.
        /// </summary>
        private void MoveNode(int nodeCandidate,int clusterCandidate)
        {
            int currentCluster = _cluster[nodeCandidate];
            _wForCluster[currentCluster] = _wForCluster[currentCluster] - Param.Weight(nodeCandidate);
            _wForCluster[clusterCandidate] = _wForCluster[clusterCandidate] + Param.Weight(nodeCandidate);
            _cluster[nodeCandidate] = clusterCandidate;
            _clusterCenter[currentCluster] = ClusterCenter(currentCluster);
            _clusterCenter[clusterCandidate] = ClusterCenter(clusterCandidate);
        }

        /// <summary>
        /// Medoid search: among the cluster's nodes other than node 0 (i starts at 1), picks the
        /// one with the smallest summed Cost from all cluster members, including node 0 when it
        /// belongs to the cluster. The first minimum wins, and a cluster with no such node returns
        /// -1.
        /// </summary>
        private int ClusterCenter(int clusterId)
        {
            int bestCandidate = -1;
            double bestCost=0;
            bool isFirst = true;
            for (int i = 1; i < Param.NumberOfNodes; i++)
            {
                if (_cluster[i] != clusterId) continue;
                // sum of distances of points in cluster to this point
                double curCost = 0;
                for (int j = 0; j < Param.NumberOfNodes; j++)
                {
                    curCost += clusterId == _cluster[j] ? Param.Cost(j, i) : 0;
                }
                if (isFirst || bestCost > curCost)
                {
                    isFirst = false;
                    bestCandidate = i;
                    bestCost = curCost;
                }
            }
            return bestCandidate;
        }

        // take the current weight of the cluster and the change in weight for the cluster
        // outputs a key value pair with two values  
        //   Key : total weight difference if cluster is overloaded
        //   value: total wight difference if we reduce the load on the cluster, i.e. other clusters have higher frequency of being overloaded
        //   for capacitated
        private KeyValuePair<double,double> WeightChange(double currentWeight, double nextWeight, int clusterId)
        {
            // Example with cap 100: going from 90 to 110 takes the x-o branch and gives pu = 10² =
            // 100 and pr = 10³ = 1000. A next weight exactly equal to cap also lands in that
            // branch, with pr = 0.
            double pu, pr;
            double cap = Param.Cars[CarIdForCluster[clusterId]].LoadCapacity;
            if (currentWeight < nextWeight)
            {
                // ooo
                if (cap < currentWeight)
                {
                    pu = 0;
                    pr = nextWeight - currentWeight;
                    pr = pr * pr * pr;
                }
                // x-x
                else if (nextWeight < cap)
                {
                    pu = nextWeight - currentWeight;
                    pu *= pu;
                    pr = 0;
                }
                // x-o
                else
                {
                    pu = cap - currentWeight;
                    pr = nextWeight - cap;
                    pu *= pu;
                    pr = pr * pr * pr;
                }
            }
            else
            {
                
                //mxm
                if (cap < nextWeight)
                {
                    pu = currentWeight - nextWeight;
                    pr = 0;
                    pu *= pu;
                }
                // xox
                else if (cap < currentWeight)
                {
                    pu = currentWeight - cap;
                    pr = cap - nextWeight;
                    pu *= pu;
                    pr = pr * pr * pr;

                }
                // oxo
                else
                {
                    pu = 0;
                    pr = currentWeight - nextWeight;
                    pr = pr * pr * pr;
                }
            }
            return new KeyValuePair<double, double>(pu,pr);
        }

        /// <summary>
        /// Weighs the Value difference at half the Key difference and returns the sign of the
        /// total. For example, a = (3, 4) against (0, 0) gives 3 + 2 = 5, so the result is 1.
        /// </summary>
        private static int ScoreCompare(KeyValuePair<double,double> a, KeyValuePair<double,double> b)
        {
            double v = (a.Key - b.Key);
            v += (0.5*(a.Value - b.Value));
            return v < 0 ? -1 : (v > 0 ? 1 : 0);
        }


        /// <summary>
        /// Key is the distance saved by moving node i: its Cost to its current center minus its
        /// Cost to the candidate cluster's center. A positive Key means the candidate center is
        /// closer.
        /// </summary>
        private KeyValuePair<double,double> ScoreOfMove(int i, int clusterCandidate)
        {
            double gainCurr = Param.Cost(i,_clusterCenter[_cluster[i]]);
            double lossNext = Param.Cost(i,_clusterCenter[clusterCandidate]);
            double gain = gainCurr - lossNext;

            // initial check two weight of two target cluster for i th node
            var wCurr = WeightChange(_wForCluster[_cluster[i]],_wForCluster[_cluster[i]]- Param.Weight(i),_cluster[i]);
            var wNext = WeightChange(_wForCluster[clusterCandidate],_wForCluster[clusterCandidate]+ Param.Weight(i),clusterCandidate);
            // Each cluster contributes pu minus pr, so a large cubic pr term pulls the sum down.
            double pw = (wCurr.Key - wCurr.Value);
            double wPt = (wNext.Key - wNext.Value);

            double wat = pw + wPt;
            
            // When the sum is below 1, it is replaced by how much the move narrows the gap between
            // the two clusters' load ratios, scaled by their combined capacity. Example with both
            // caps at 100, loads 80 and 40 and node weight 10: the sum is -1000 + 100 = -900, the
            // gap falls from |0.8-0.4| = 0.4 to |0.7-0.5| = 0.2, and the result is 0.2 × 200 = 40.
            if (wat < 1)
            {
                double badness = System.Math.Abs(_wForCluster[_cluster[i]]/Param.Cars[CarIdForCluster[_cluster[i]]].LoadCapacity
                    - _wForCluster[clusterCandidate]/Param.Cars[CarIdForCluster[clusterCandidate]].LoadCapacity);
                wPt = System.Math.Abs((_wForCluster[_cluster[i]]- Param.Weight(i))/Param.Cars[CarIdForCluster[_cluster[i]]].LoadCapacity
                    - (_wForCluster[clusterCandidate]+ Param.Weight(i))/Param.Cars[CarIdForCluster[clusterCandidate]].LoadCapacity);
                wat = badness - wPt;
                wat *= Param.Cars[CarIdForCluster[clusterCandidate]].LoadCapacity+ Param.Cars[CarIdForCluster[_cluster[i]]].LoadCapacity;
            }
            return new KeyValuePair<double, double>(gain,wat);
        }

    }
}
