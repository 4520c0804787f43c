/*
 * Problem data and settings for the solver: the origin-destination cost table, drop-offs, cars and
 * genetic settings. InputNodes must fill Mapper first. Weight, Cost, GenomSize and GetPrivoraPoint
 * all translate dense solver indices back to original ids through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PointMap.Geometry;

namespace Spitfire.Contract.Model.MTSP
{
    [Obsolete("Multiple Traveling Salesman Problem is not supported in Spitfire anymore")]
    public class Parameters
    {
        public Dictionary<int, Dictionary<int, double>> OriginDestinationCost { get; set; }
        /// <summary>
        /// The first side holds original node ids and the second holds dense solver indices.
        /// GetBySecond turns an index back into an id.
        /// </summary>
        public BidirectionalMapper<int, int> Mapper;
        private List<int> _sortedCarCapacityIndex;
        public Dictionary<int, DropOff> DropOffs { get; set; }
        public float LoadCoefficient { get; set; }
        public int NumberOfPopulation { get; set; }
        public int NumberOfGenerations { get; set; }
        public float MutationChance { get; set; }
        public int NumberOfSalesmen => Cars.Count;

        public int NumberOfThreads;

        public DropOff Depot { get; set; }
        public List<Car> Cars { get; set; }

        public double SumOfWeight()
        {
            return Mapper.GetKeys().Sum(k => DropOffs[k].Weight);
        }

        public int GenomSize()
        {
            return NumberOfNodes + NumberOfSalesmen - 1;
        }

        public int NumberOfNodes => Mapper.Count;



        public Parameters()
        {
            OriginDestinationCost = new Dictionary<int, Dictionary<int, double>>();
            DropOffs = new Dictionary<int, DropOff>();
            Mapper = new BidirectionalMapper<int, int>();
            NumberOfThreads = 1;
        }

        /// <summary>
        /// The cost table's outer dictionary is copied but its inner rows are shared. DropOffs and
        /// Depot are shared, Cars is copied as a list, and the capacity-order cache is rebuilt on
        /// demand.
        /// </summary>
        public Parameters(Parameters param)
        {
            OriginDestinationCost = new Dictionary<int, Dictionary<int, double>>(param.OriginDestinationCost);
            LoadCoefficient = param.LoadCoefficient;
            NumberOfPopulation = param.NumberOfPopulation;
            NumberOfGenerations = param.NumberOfGenerations;
            MutationChance = param.MutationChance;
            Depot = param.Depot;
            Mapper = new BidirectionalMapper<int, int>(param.Mapper);
            DropOffs = param.DropOffs;
            Cars = param.Cars.ToList();
            NumberOfThreads = param.NumberOfThreads;
        }

        /// <summary>
        /// With a depot, the depot gets index 0 and the other nodes get 1, 2 and so on, skipping
        /// repeats of the depot id. Without one, numbering starts at 0, so the first node plays the
        /// depot role in Cost.
        /// </summary>
        public void InputNodes(List<int> nodes, int depot = -1, bool hasDepot = false)
        {
            var count = 0;
            if (hasDepot)
            {
                Mapper.Add(depot, 0);
                count = 1;
            }

            foreach (var node in nodes.Where(node => !hasDepot || (node != depot)))
            {
                Mapper.Add(node, count);
                count++;
            }
        }

        public List<int> TranslateResult(List<int> solution)
        {
            // Negative route separators become index 0, so they map back to the depot id.
            return solution.Select(t => (t <= 0) ? 0 : t).Select(key => Mapper.GetBySecond(key)).ToList();
        }

        public double Weight(int id)
        {
            return DropOffs[Mapper.GetBySecond(id)].Weight;
        }
        /// <summary>
        /// Indices of 0 or below all mean the depot. Two of them in a row cost 10000000, so empty
        /// routes and back-to-back separators are heavily penalised.
        /// </summary>
        public double Cost(int i, int j)
        {
            if (i <= 0 && j <= 0)
                return 10000000;
            if (i < 0)
                i = 0;
            if (j < 0)
                j = 0;
            var t = OriginDestinationCost[Mapper.GetBySecond(i)];
            return t[Mapper.GetBySecond(j)];
        }
        public PrivoraPoint GetPrivoraPoint(int index)
        {
            index = index < 0 ? 0 : index;
            return DropOffs[Mapper.GetBySecond(index)];

        }
        /// <summary>
        /// Negative atan2 results are shifted by π into [0, π], so opposite directions get the same
        /// angle. Example: a = (0,0), b = (1,1) gives -3π/4 + π = 45 degrees.
        /// </summary>
        public double Angle(KeyValuePair<double, double> a, KeyValuePair<double, double> b, bool inDegree = true)
        {
            double deltaY = a.Value - b.Value;
            double deltaX = a.Key - b.Key;
            double result = Math.Atan2(deltaY, deltaX);
            result = (result < 0) ? (result + Math.PI) : result;
            return inDegree ? result * 180 / Math.PI : result;
        }

        /// <summary>
        /// Car positions in ascending LoadCapacity order, cached on first call. Example: capacities
        /// [5,2,9] give [1,0,2]. Later changes to Cars are not reflected.
        /// </summary>
        public List<int> SortedCapacityIndices()
        {
            return _sortedCarCapacityIndex ?? (_sortedCarCapacityIndex = Cars.Select(c => c.LoadCapacity)
                .Select((w, i) => new KeyValuePair<double, int>(w, i)).OrderBy(x => x.Key).Select(x => x.Value)
                .ToList());
        }
    }
}
