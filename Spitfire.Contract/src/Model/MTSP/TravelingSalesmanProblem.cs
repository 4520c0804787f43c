/*
 * Evolves route genomes for one or more salesmen with a genetic algorithm that minimizes total
 * route cost plus a penalty for unbalanced routes. Positive values are destinations, and
 * non-positive values mark where each salesman's route starts, read circularly. Solve seeds a
 * shuffled population. Each generation it scores all genomes, picks parents with a roulette
 * weighted by inverse cost, breeds two children per pair through greedy neighbour crossover and
 * mutation, and carries over the cheapest 20% plus 10% heavily mutated copies. The fitness list
 * and aggregate are shared state that CalcualteAllFitness must refresh before selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spitfire.Contract.Model.MTSP
{
    [Obsolete("Multiple Traveling Salesman Problem is not supported in Spitfire anymore")]
    public class TravelingSalesmanProblem
    {
        private List<List<int>> _population;
        public Parameters Param;
        /// <summary>
        /// Sum of 1000000 / fitness over the population; ParentSelection uses the same inverse, so
        /// cheaper genomes get wider slices.
        /// </summary>
        private double _fitnessAggregate;
        private List<double> _rouletteWheel;
        private readonly Random _random;
        /// <summary>
        /// Lower is better; -1 means nothing has been evaluated yet.
        /// </summary>
        public double BestFoundFitness { get; internal set; }
        public List<int> BestFoundSolution { get; internal set; }
        public List<int> RemovedDestinations { get; set; }


        public TravelingSalesmanProblem(Parameters param)
        {
            Param = param;
            _population = new List<List<int>>();
            BestFoundFitness = -1;
            // Unseeded, so runs are not repeatable.
            _random = new Random();
            RemovedDestinations = new List<int>();
        }

        /// <summary>
        /// Sums consecutive costs in list order, then adds the leg from the last element to 0.
        /// </summary>
        public double DistanceCovered(List<int> genom)
        {
            double actualDistance = 0;
            for (int i = 0; i < genom.Count - 1; i++)
            {
                actualDistance += Param.Cost(genom[i], genom[i + 1]);
            }

            actualDistance += Param.Cost(genom[genom.Count - 1], 0);
            return actualDistance;
        }

        private void FirstGeneration()
        {
            for (int ii = 0; ii < Param.NumberOfPopulation; ii++)
            {
                // Markers 0, -1, ... come first in the range and destinations follow; the later
                // OrderBy shuffles them.
                var population = Enumerable.Range(1 - Param.NumberOfSalesmen, Param.GenomSize()).ToList();
                population = population.OrderBy(x => _random.Next()).ToList();
                _population.Add(population);
            }
        }

        private void CalcualteAllFitness()
        {
            _rouletteWheel = new List<double>();
            _fitnessAggregate = 0;
            foreach (var t in _population)
            {
                var result = Fitness(t);
                _fitnessAggregate += 1000000 / result;
                _rouletteWheel.Add(result);
                // A lower cost wins; the <= 0 test lets the first genome replace the initial -1.
                if (result < BestFoundFitness || BestFoundFitness <= 0)
                {
                    BestFoundFitness = result;
                    BestFoundSolution = new List<int>(t);
                }
            }
        }

        public void Solve(bool removeExtraDestinations = true)
        {
            var replacingRate = 0.2; // Chance that an old unit is ramplaced with the 'young'
            var mutationReplacingRate = 0.1; // Chance that an mutated unit replaces an 'old' unit
            int replacing = (int)(Param.NumberOfPopulation * replacingRate);
            int newMuts = (int)(Param.NumberOfPopulation * mutationReplacingRate);

            FirstGeneration();
            for (var iter = 0; iter < Param.NumberOfGenerations; iter++)
            {
                CalcualteAllFitness();

                List<List<int>> newPop = new List<List<int>>();
                // A population of 100 gives replacing 20 and newMuts 10, so the loop runs i =
                // 0..68, giving 70 children, plus 20 elites and 10 mutants.
                for (int i = 0; i < _population.Count - replacing - newMuts; i += 2)
                {
                    KeyValuePair<int, int> parent = NaturalSelection();
                    var (child1, child2) = Crossover(parent.Key, parent.Value);

                    newPop.Add(Mutate(child1));
                    newPop.Add(Mutate(child2));

                }

                // Ascending order puts the cheapest genomes first, and they are kept as elites.
                List<int> bests = _rouletteWheel.Select((key, idx) => new KeyValuePair<double, int>(key, idx)).OrderBy(x => x.Key).Select(x => x.Value).ToList();

                for (var replace_idx = 0; replace_idx < replacing; replace_idx++)
                {
                    newPop.Add(_population[bests[replace_idx]].ToList());
                }

                for (int i = 0; i < newMuts; i++)
                {
                    int individum_idx = _random.Next(Param.NumberOfPopulation);
                    // Chance 1 forces each call to act on genomes longer than 3, so the copy is
                    // reshaped four times.
                    var individum = Mutate(_population[individum_idx], 1);
                    individum = Mutate(individum, 1);
                    individum = Mutate(individum, 1);
                    individum = Mutate(individum, 1);
                    newPop.Add(individum);
                }
                _population = newPop;
            }
            CalcualteAllFitness(); // just for keeping FitnessAggtegate and RouletteWheel right
        }

        private (List<int>, List<int>) Crossover(int parent1, int parent2)
        {
            // Builds one child by reading neighbours backward and one by reading them forward,
            // from the same two parents.
            List<int> child1 = CrossoverWithDirection(parent1, parent2, 0);
            List<int> child2 = CrossoverWithDirection(parent1, parent2, 1);
            return (child1, child2);
        }
        /// <summary>
        /// Roulette on inverse cost: costs 100 and 200 give slices of 10000 and 5000, so the first
        /// is picked twice as often. Returns -1 only when no slice passes the drawn point.
        /// </summary>
        private int ParentSelection()
        {
            double aggregate = 0;
            var selection = _random.NextDouble() * _fitnessAggregate;
            for (int idx = 0; idx < _rouletteWheel.Count; idx++)
            {
                if (aggregate + (1000000 / _rouletteWheel[idx]) > selection)
                {
                    return idx;
                }
                aggregate += 1000000 / _rouletteWheel[idx];
            }

            return -1;
        }

        private KeyValuePair<int, int> NaturalSelection()
        {
            var parent1 = ParentSelection();
            var parent2 = ParentSelection();
            for (; parent2 == parent1; parent2 = ParentSelection()) { }
            return new KeyValuePair<int, int>(parent1, parent2);
        }

        /// <summary>
        /// Returns each route's distance, starting at the first marker and wrapping around; each
        /// route includes the leg out of its marker and the leg into the next marker.
        /// </summary>
        private List<double> SubFitness(List<int> solution)
        {
            List<double> subFitness = new List<double>();
            int zeroIndex = -1;
            int i;
            for (i = 0; i < solution.Count; i++)
            {
                if (solution[i] <= 0)
                {
                    zeroIndex = i;
                    break;
                }
            }

            subFitness.Add(0);

            int loopIndex = zeroIndex;
            int loopCounter = 0;
            while (loopCounter < solution.Count)
            {
                if (solution[loopIndex] <= 0 && loopIndex != zeroIndex)
                {
                    subFitness.Add(0);
                }

                subFitness[subFitness.Count - 1] += Param.Cost(solution[loopIndex], solution[(loopIndex + 1) % solution.Count]);
                ++loopCounter;
                loopIndex = (loopIndex + 1) % solution.Count;
            }

            return subFitness;
        }


        /// <summary>
        /// Adds the total distance to the Euclidean norm of the route distances, so at equal totals
        /// balanced routes cost less: routes of 3 and 4 give 7 + 5 = 12, while 7 and 0 give 7 + 7 =
        /// 14.
        /// </summary>
        public double Fitness(List<int> solution)
        {
            List<double> subFitness = SubFitness(solution);
            double result = 0;
            double squareSum = 0;
            foreach (var item in subFitness)
            {
                result += item;
                squareSum += item * item;
            }
            return Math.Sqrt(squareSum) + result;
        }


        /// <summary>
        /// Mutates with probability chance; a skipped draw or a genome of three or fewer elements
        /// returns the same instance. Otherwise it reverses a middle segment or moves it to the
        /// front.
        /// </summary>
        public List<int> Mutate(List<int> genome, float chance = -1)
        {
            if (chance < 0) chance = Param.MutationChance;
            if (_random.NextDouble() > chance) return genome;
            if (genome.Count <= 3) return genome;

            int start, end;
            do
            {
                start = _random.Next(1, genome.Count() / 2);
                end = _random.Next(genome.Count());
            } while (start >= end);

            var start2 = Slice(genome, 0, start);
            var mid1 = Slice(genome, start, end);
            var end2 = Slice(genome, end, genome.Count());

            if (_random.NextDouble() < 0.5)
            {
                mid1 = mid1.AsEnumerable().Reverse().ToList();
                start2 = start2.Concat(mid1).ToList();
                return start2.Concat(end2).ToList();
            }
            start2 = mid1.Concat(start2).ToList();
            return start2.Concat(end2).ToList();
        }

        /// <summary>
        /// Greedy crossover on population indices: it walks from a random element of parent1, keeps
        /// the cheaper next or previous neighbour found in either parent, and removes each visited
        /// element from both copies, so the child is a full permutation.
        /// </summary>
        private List<int> CrossoverWithDirection(int parent1, int parent2, int dir)
        {
            var p1 = new List<int>(_population[parent1]);
            var p2 = new List<int>(_population[parent2]);
            var rIdx = _random.Next(0, _population[parent1].Count());
            var element = _population[parent1][rIdx];
            var children = new List<int> { element };
            while (p1.Count() > 1)
            {
                double minVal1, minVal2;
                int minItem1, minItem2;
                if (dir == 1)
                {
                    minItem1 = NextNode(p1, element);
                    minItem2 = NextNode(p2, element);
                    minVal1 = Param.Cost(element, minItem1);
                    minVal2 = Param.Cost(element, minItem2);
                }
                else
                {
                    minItem1 = PreviousNode(p1, element);
                    minItem2 = PreviousNode(p2, element);
                    minVal1 = Param.Cost(minItem1, element);
                    minVal2 = Param.Cost(minItem2, element);
                }

                element = minVal1 < minVal2 ? minItem1 : minItem2;
                children.Add(element);
            }
            return children;
        }
        /// <summary>
        /// Returns the element after x, wrapping around, and removes x from the list.
        /// </summary>
        public int NextNode(List<int> list, int x)
        {
            var index = list.FindIndex(i => i == x);
            var result = index == list.Count() - 1 ? list[0] : list[index + 1];
            list.RemoveAt(index);
            return result;
        }
        /// <summary>
        /// Returns the element before x, wrapping around, and removes x from the list.
        /// </summary>
        public int PreviousNode(List<int> list, int x)
        {
            var index = list.FindIndex(i => i == x);
            var result = index == 0 ? list[list.Count() - 1] : list[index - 1];
            list.RemoveAt(index);
            return result;
        }
        /// <summary>
        /// Takes the half-open range [startIndex, endIndex).
        /// </summary>
        public List<int> Slice(List<int> inputList, int startIndex, int endIndex)
        {
            int count = endIndex - startIndex;
            return inputList.Skip(startIndex).Take(count).ToList();
        }
    }
}
