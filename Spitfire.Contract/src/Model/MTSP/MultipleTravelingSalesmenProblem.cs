/*
 * Genetic algorithm that routes one or more cars over the nodes indexed by Parameters. Each genome
 * is a cyclic permutation of the indices from 1 - NumberOfSalesmen up to NumberOfNodes - 1. Index
 * 0 is the depot, and each negative value starts another car's route. Solve builds the first
 * generation. Each generation is then scored into a roulette wheel and bred by greedy neighbour
 * crossover and segment mutation, and the best genome is carried over. For a single car, Solve
 * then cuts contiguous stops from the best tour until it fits that car's range and load, and
 * records the cut stops in RemovedDestinations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spitfire.Contract.Model.MTSP
{
    [Obsolete("Multiple Traveling Salesman Problem is not supported in Spitfire anymore")]
    public class MultipleTravelingSalesmenProblem
    {

        /// <summary>
        /// Lower is better. The value -1 means no genome has been scored yet, and
        /// CalcualteAllFitness accepts the first genome it sees while the value is not positive.
        /// </summary>
        public double BestFoundFitness { get; internal set; }
        private List<List<int>> _population;
        public Parameters Param;
        /// <summary>
        /// Sum of 1000000 / fitness over the population, which is the total width of the roulette
        /// wheel used by ParentSelection.
        /// </summary>
        private double _fitnessAggregate;
        /// <summary>
        /// Raw fitness per genome, in population order. ParentSelection converts each entry to a
        /// slice width of 1000000 / fitness.
        /// </summary>
        private List<double> _rouletteWheel;
        public List<int> BestFoundSolution  { get; internal set; }
        public List<int> RemovedDestinations { get; set; }

        private readonly Random _random;
        public MultipleTravelingSalesmenProblem(Parameters param)
        {
            Param = param;
            _population = new List<List<int>>();
            BestFoundFitness = -1;
            _random = new Random();
            RemovedDestinations = new List<int>();
        }

        public double TotalLoad(List<int> genom)
        {
            return genom.Sum(t => Param.Weight(t));
        }

        /// <summary>
        /// Closes the tour by adding the edge from the last element back to the first. Example:
        /// [0,2,1] costs Cost(0,2)+Cost(2,1)+Cost(1,0). Requires a non-empty genome.
        /// </summary>
        public double DistanceCovered(List<int> genom)
        {
            double result = 0;
            for (var i = 0; i < genom.Count - 1; i++)
            {
                result += Param.Cost(genom[i], genom[i + 1]);
            }
            result += Param.Cost(genom[genom.Count - 1], genom[0]);
            return result;
        }

        /// <summary>
        /// The first individual keeps the ascending order, and every later one is shuffled.
        /// Example: 5 nodes and 3 cars give GenomSize 7 and the values -2..4.
        /// </summary>
        private void FirstGeneration()
        {
            for (var index = 0; index < Param.NumberOfPopulation; index++)
            {
                var q = Enumerable.Range(1 - Param.NumberOfSalesmen, Param.GenomSize()).ToList();
                if (index != 0)
                {
                    q = q.OrderBy(x => _random.Next()).ToList();
                }
                _population.Add(q);
            }
        }
        /// <summary>
        /// Rebuilds the wheel for the current population. Cheaper genomes get wider slices because
        /// each slice is the inverse of its fitness. The best genome is copied, so later mutation
        /// of the population cannot alter it.
        /// </summary>
        private void CalcualteAllFitness()
        {
            _rouletteWheel = new List<double>();
            _fitnessAggregate = 0;
            foreach (var genom in _population)
            {
                var fitness = Fitness(genom);
                _fitnessAggregate += 1000000 / fitness;
                _rouletteWheel.Add(fitness);
                if (fitness >= BestFoundFitness && BestFoundFitness > 0)
                    continue;
                BestFoundFitness = fitness;
                BestFoundSolution = new List<int>(genom);
            }
        }

        public bool Solve(bool removeExtraDestinations = true)
        {
            FirstGeneration();
            for (var itr = 0; itr < Param.NumberOfGenerations; itr++)
            {
                CalcualteAllFitness();
                var reproductionPopulation = new List<List<int>>();
                // Runs Count/2 - 1 pairs, each giving two children, and the two lines after the
                // loop add two more genomes. The size therefore stays the same: a population of 10
                // gives 4 pairs, 8 children, plus 2.
                for (var index = 0; index < _population.Count / 2 - 1; index++)
                {
                    var ns = NaturalSelection();
                    var crossOver = Crossover(ns.Key, ns.Value);
                    reproductionPopulation.Add(Mutate(crossOver.Key, -1));
                    reproductionPopulation.Add(Mutate(crossOver.Value, -1));
                }
                reproductionPopulation.Add(BestFoundSolution);
                // A chance of 1 forces a mutation whenever the genome has more than 3 elements, so
                // a perturbed copy of the elite competes next generation.
                reproductionPopulation.Add(Mutate(BestFoundSolution, 1));
                _population = reproductionPopulation;
            }
            if (!removeExtraDestinations)
                return true;
            // Trimming only runs with exactly one car, whose limits are read from Cars[0].
            if (Param.NumberOfSalesmen > 1)
                return true;
            while (DistanceCovered(BestFoundSolution) > Param.Cars[0].ListedRange || TotalLoad(BestFoundSolution) > Param.Cars[0].LoadCapacity)
            {
                // First searches windows of up to 5 stops. If none is acceptable, it widens the
                // search to Count - 1 stops. If neither search finds a window, Solve returns
                // false.
                var result = BestQueueToRemove(BestFoundSolution, Param.Cars[0].ListedRange, Param.Cars[0].LoadCapacity);
                if (result.Key == -1)
                {
                    result = BestQueueToRemove(BestFoundSolution, Param.Cars[0].ListedRange, Param.Cars[0].LoadCapacity, BestFoundSolution.Count - 1);
                }
                if (result.Key == -1)
                    return false;
                // A window may wrap past the end of the list. Example: Count 8, start 6, length 4
                // gives t = 2, so indices 6 and 7 are removed, then indices 0 and 1.
                if (result.Key + result.Value < BestFoundSolution.Count)
                {
                    RemovedDestinations.AddRange(BestFoundSolution.GetRange(result.Key, result.Value));
                    BestFoundSolution.RemoveRange(result.Key, result.Value);
                }
                else
                {
                    var t = BestFoundSolution.Count - result.Key;
                    RemovedDestinations.AddRange(BestFoundSolution.GetRange(result.Key, t));
                    RemovedDestinations.AddRange(BestFoundSolution.GetRange(0, result.Value - t));
                    BestFoundSolution.RemoveRange(result.Key, t);
                    BestFoundSolution.RemoveRange(0, result.Value - t);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the weight and closed-tour cost of the solution with count consecutive positions
        /// from start skipped. It walks n - count nodes starting just before start and jumps over
        /// the window. Example: n = 6, start = 2, count = 2 visits 1, 4, 5, 0. The result is
        /// (-1,-1) when fewer than two nodes would remain. With count 0 it returns the full tour.
        /// </summary>
        public KeyValuePair<double, double> WeightDistanceAfterRemove(List<int> solution, int start, int count)
        {
            if (count >= solution.Count - 1)
                return new KeyValuePair<double, double>(-1, -1);
            double weight = 0, distance = 0;
            var b = ((solution.Count + start - 1) % solution.Count);
            for (var a = 0; a < solution.Count - count; a++)
            {
                int next;
                if ((((b + 1) % solution.Count) == start))
                {
                    next = (b + 1 + count) % solution.Count;
                }
                else
                {
                    next = (b + 1) % solution.Count;
                }
                weight += Param.Weight(solution[b]);
                distance += Param.Cost(solution[b], solution[next]);
                b = next;
            }
            return new KeyValuePair<double, double>(weight, distance);
        }

        /// <summary>
        /// Returns (start, length) of the window to cut, or (-1, -1) when no window was accepted.
        /// Limits are taken from Cars[0]. initializedLoad and initializedDistance track whether the
        /// current choice still breaks each limit.
        /// </summary>
        public KeyValuePair<int, int> BestQueueToRemove(List<int> solution, double maxDistance, double maxLoad, int maxDrop = 5)
        {
            var bestStart = -1;
            var max = -1;
            var result = WeightDistanceAfterRemove(solution, 0, 0);
            var weight = result.Key;
            var distance = result.Value;
            var initializedLoad = weight > Param.Cars[0].LoadCapacity;
            var initializedDistance = distance > Param.Cars[0].ListedRange;
            var zeroIndex = solution.FindIndex(x => x == 0);
            var i = zeroIndex;
            // Starts just after the depot, and counter makes each of the n positions a start once.
            i = (i + 1) % solution.Count;
            var counter = 0;
            while (counter < solution.Count)
            {
                for (var cnt = 1; cnt <= maxDrop; cnt++)
                {
                    var index = (i + cnt - 1) % solution.Count;
                    // Skips any circular window [i, index] that covers the depot position.
                    // Example: n = 8, depot at 0, i = 6, cnt = 4 gives index 1, which wraps over 0
                    // and is skipped.
                    if ((i <= index && i <= zeroIndex && zeroIndex <= index) || (i > index && (zeroIndex >= i || zeroIndex <= index)))
                    {
                        continue;
                    }
                    result = WeightDistanceAfterRemove(solution, i, cnt);
                    if (result.Key < 0 || result.Value < 0)
                        continue;

                    var loadExceed = result.Key > Param.Cars[0].LoadCapacity;
                    var distanceExceed = result.Value > Param.Cars[0].ListedRange;
                    // The candidate is rejected when this whole condition holds. Traced cases: a
                    // window satisfying both limits replaces a choice breaking both. A window
                    // still breaking both never replaces a choice breaking both. Among windows
                    // satisfying both limits, a smaller cnt wins. At equal cnt, a higher weight
                    // per distance wins, or a window with weight not lower and distance not
                    // higher.
                    if ((!(initializedLoad && initializedDistance) || (loadExceed && distanceExceed)) &&
                        (!initializedLoad || loadExceed || distanceExceed || initializedDistance) &&
                        !(!initializedLoad && !loadExceed && !distanceExceed && initializedDistance) &&
                        ((!(loadExceed && !initializedLoad && !distanceExceed && initializedDistance) &&
                          !(!loadExceed && initializedLoad && distanceExceed && !initializedDistance)) || !(result.Value < distance)) &&
                        (!(!distanceExceed && !initializedDistance && loadExceed && initializedLoad) || !(result.Key < weight)) &&
                        (!(distanceExceed && initializedDistance && !loadExceed && !initializedLoad) || !(result.Value < distance)) &&
                        (loadExceed || !(result.Key >= weight) || !(result.Value <= distance) || cnt > max) &&
                        (distanceExceed || initializedDistance || loadExceed || initializedLoad ||
                         (cnt >= max && (cnt != max || !(result.Key / result.Value > weight / distance)))))
                    {
                        continue;
                    }
                    max = cnt;
                    bestStart = i;
                    distance = result.Value;
                    weight = result.Key;
                    initializedLoad = loadExceed;
                    initializedDistance = distanceExceed;
                }
                counter++;
                i = (i + 1) % solution.Count;
            }

            return new KeyValuePair<int, int>(bestStart, max);
        }
        /// <summary>
        /// Key comes from walking predecessors (direction 0) and Value from walking successors
        /// (direction 1).
        /// </summary>
        private KeyValuePair<List<int>, List<int>> Crossover(int parent1, int parent2)
        {
            var o2 = CrossoverWithDirection(parent1, parent2, 0);
            var o1 = CrossoverWithDirection(parent1, parent2, 1);
            return new KeyValuePair<List<int>, List<int>>(o2, o1);
        }
        /// <summary>
        /// Roulette draw over slices of width 1000000 / fitness. Returns -1 only if the running
        /// total never passes the drawn value.
        /// </summary>
        private int ParentSelection()
        {
            double i = 0;
            var x = _random.NextDouble() * _fitnessAggregate;
            for (var index = 0; index < _rouletteWheel.Count; index++)
            {
                if (i + 1000000 / _rouletteWheel[index] > x)
                    return index;
                i += 1000000 / _rouletteWheel[index];
            }
            return -1;
        }

        /// <summary>
        /// Retries the second parent up to 10 times while it equals the first. If maxNum reaches 0,
        /// including on a late success, the second parent is set to the first parent shifted by a
        /// random offset in [0, Count-2], wrapped.
        /// </summary>
        private KeyValuePair<int, int> NaturalSelection()
        {
            var parent1 = ParentSelection();
            var parent2 = ParentSelection();
            var maxNum = 10;
            while (parent2 == parent1 && maxNum-- > 0)
                parent2 = ParentSelection();
            if (maxNum <= 0)
                parent2 = ((((_random.Next(_population.Count - 1) + parent1)) % _population.Count));
            return new KeyValuePair<int, int>(parent1, parent2);
        }

        /// <summary>
        /// Splits the cyclic genome at every value of 0 or below, starting from the first one, and
        /// sums edge costs per segment. Example: [-1,3,0,2,1] gives [Cost(-1,3)+Cost(3,0),
        /// Cost(0,2)+Cost(2,1)+Cost(1,-1)]. The genome must hold such a value, which every genome
        /// from FirstGeneration does.
        /// </summary>
        private List<double> SubFitness(List<int> solution)
        {
            var result = new List<double>();
            var start = -1;
            int i;
            for (i = 0; i < solution.Count; i++)
            {
                if (solution[i] <= 0)
                {
                    start = i;
                    break;
                }
            }
            result.Add(0);
            i = start;
            for (var counter = 0; counter < solution.Count; counter++)
            {
                if (solution[i] <= 0 && i != start)
                {
                    result.Add(0);
                }
                result[result.Count - 1] += Param.Cost(solution[i], solution[(i + 1) % solution.Count]);
                i = ((i + 1) % solution.Count);
            }
            return result;
        }
        /// <summary>
        /// Total route cost plus the Euclidean norm of the per-route costs, which penalises
        /// unbalanced routes. Example: routes of 3 and 4 score 7 + 5 = 12, while routes of 7 and 0
        /// score 7 + 7 = 14.
        /// </summary>
        public double Fitness(List<int> solution)
        {
            var subFitness = SubFitness(solution);
            double sum = 0, sd = 0;
            foreach (var tempDis in subFitness)
            {
                sum += tempDis;
                sd += tempDis * tempDis;
            }
            return sum + Math.Sqrt(sd);
        }

        /// <summary>
        /// A negative chance means MutationChance is used. When no mutation happens, or the genome
        /// has 3 or fewer elements, the same list instance is returned.
        /// </summary>
        public List<int> Mutate(List<int> a, float chance = -1)
        {
            if (chance < 0)
            {
                chance = Param.MutationChance;
            }
            if (_random.NextDouble() > chance)
                return a;
            if (a.Count <= 3)
                return a;
            int i, j;
            do
            {
                // i lies in [1, Count/2) and j in (i, Count), so the middle block [i, j) is never
                // empty.
                i = _random.Next(1, a.Count() / 2);
                j = _random.Next(a.Count());
            } while (i >= j);
            var histPart = Slice(a, 0, i);
            var midPart = Slice(a, i, j);
            var tailPart = Slice(a, j, a.Count());
            // Either reverses the block or moves it in front of the head. Example: [a,b,c,d,e,f]
            // with i = 2, j = 4 gives a,b,d,c,e,f or c,d,a,b,e,f.
            if (_random.NextDouble() < 0.5)
            {
                midPart = midPart.AsEnumerable().Reverse().ToList();
                histPart = histPart.Concat(midPart).ToList();
                return histPart.Concat(tailPart).ToList();
            }
            histPart = midPart.Concat(histPart).ToList();
            return histPart.Concat(tailPart).ToList();
        }

        /// <summary>
        /// Starts at a random element of parent1. At each step it moves to the cheaper of the two
        /// parents' neighbours of the current node. Both helpers remove the current node from their
        /// copy, so neighbours are always unvisited. For parents holding the same values, the child
        /// is a permutation of them.
        /// </summary>
        private List<int> CrossoverWithDirection(int parent1, int parent2, int dir)
        {
            var pm1 = new List<int>(_population[parent1]);
            var pm2 = new List<int>(_population[parent2]);
            var cycle = _random.Next(0, _population[parent1].Count());
            var paren1Node = _population[parent1][cycle];
            var returnValue = new List<int> { paren1Node };
            while (pm1.Count() > 1)
            {
                double cost1, cost2;
                int next1, next2;
                if (dir == 1)
                {
                    next1 = NextNode(pm1, paren1Node);
                    next2 = NextNode(pm2, paren1Node);
                    cost1 = Param.Cost(paren1Node, next1);
                    cost2 = Param.Cost(paren1Node, next2);
                }
                else
                {
                    next1 = PreviousNode(pm1, paren1Node);
                    next2 = PreviousNode(pm2, paren1Node);
                    cost1 = Param.Cost(next1, paren1Node);
                    cost2 = Param.Cost(next2, paren1Node);
                }
                paren1Node = cost1 < cost2 ? next1 : next2;
                returnValue.Add(paren1Node);
            }
            return returnValue;
        }

        /// <summary>
        /// Returns the cyclic successor of x and removes x from the list, so the caller's list
        /// shrinks by one.
        /// </summary>
        public int NextNode(List<int> list, int x)
        {
            var index = list.FindIndex(i => i == x);
            var result = index == list.Count() - 1 ? list[0] : list[index + 1];
            list.RemoveAt(index);
            return result;
        }

        public int PreviousNode(List<int> list, int x)
        {
            var index = list.FindIndex(i => i == x);
            var result = index == 0 ? list[list.Count() - 1] : list[index - 1];
            list.RemoveAt(index);
            return result;
        }
        /// <summary>
        /// Half-open range [startIndex, endIndex).
        /// </summary>
        public List<int> Slice(List<int> inputList, int startIndex, int endIndex)
        {
            var cnt = endIndex - startIndex;
            return inputList.Skip(startIndex).Take(cnt).ToList();
        }
    }
}
