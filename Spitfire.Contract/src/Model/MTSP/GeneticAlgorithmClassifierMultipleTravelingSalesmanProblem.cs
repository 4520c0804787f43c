/*
 * Evolves permutations that encode routes for several vehicles, using a genetic algorithm that
 * maximizes a constraint-aware fitness. Each genome mixes positive destination ids with
 * non-positive markers (0, -1, ...), one per salesman, and the stops after a marker up to the next
 * marker, read circularly, form that salesman's route. Solve seeds a shuffled population. Each
 * generation it scores every genome into a roulette wheel, breeds children from roulette-chosen
 * parent pairs through crossover and mutation, and carries over the two best genomes plus a few
 * heavily mutated copies. The wheel, its aggregate and the population are shared state, so
 * CalcualteAllFitness must run before any selection in a generation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spitfire.Contract.Model.MTSP
{
    [Obsolete("Multiple Traveling Salesman Problem is not supported in Spitfire anymore")]
    public class GeneticAlgorithmClassifierMultipleTravelingSalesmanProblem
    {
        /// <summary>
        /// Current generation; a genome's position here is the index used by the roulette wheel and
        /// by the crossover methods.
        /// </summary>
        private List<List<int>> _population;
        public Parameters Param;
        /// <summary>
        /// Sum of 10000 × fitness over the current population; ParentSelection scales by the same
        /// factor, so the two must stay in step.
        /// </summary>
        private double _fitnessAggregate;
        /// <summary>
        /// Fitness of each genome, aligned by index with _population.
        /// </summary>
        private List<double> _rouletteWheel;
        private readonly Random _random;
        /// <summary>
        /// Higher is better here; it starts at -1 so the first evaluated genome always becomes the
        /// best.
        /// </summary>
        public double BestFoundFitness { get; internal set; }
        public List<int> BestFoundSolution { get; internal set; }
        public List<int> RemovedDestinations { get; set; }


        public GeneticAlgorithmClassifierMultipleTravelingSalesmanProblem(Parameters param, int seed = -1)
        {
            Param = param;
            _population = new List<List<int>>();
            BestFoundFitness = -1;
            // A seed of -1 gives a time-seeded generator; any other value makes runs repeatable.
            _random = seed == -1 ? new Random() : new Random(seed);
            RemovedDestinations = new List<int>();
        }

        /// <summary>
        /// Sums the cost of each consecutive pair in list order, then adds the leg from the last
        /// element to 0, without splitting at markers as SubFitness does.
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
                // Values run upward from 1 - NumberOfSalesmen, so the markers 0, -1, ... come
                // first and the rest are destinations; 3 salesmen and GenomSize 7 give -2..4.
                var population = Enumerable.Range(1 - Param.NumberOfSalesmen, Param.GenomSize()).ToList();
                // Ordering by a random key shuffles the genome.
                population = population.OrderBy(x => _random.Next()).ToList();
                _population.Add(population);
            }
        }

        /// <summary>
        /// Rebuilds the wheel and aggregate from scratch and updates the best genome, which is
        /// stored as a separate list.
        /// </summary>
        private void CalcualteAllFitness()
        {
            _rouletteWheel = new List<double>();
            _fitnessAggregate = 0;
            foreach (var t in _population)
            {
                var result = Fitness(t);
                _fitnessAggregate += result * 10000;
                _rouletteWheel.Add(result);
                // The <= 0 test accepts the first genome while BestFoundFitness is still -1.
                if (result > BestFoundFitness || BestFoundFitness <= 0)
                {
                    BestFoundFitness = result;
                    BestFoundSolution = new List<int>(t);
                }
            }
        }

        public void Solve(bool removeExtraDestinations = true)
        {
            // remove is the count of elite genomes copied unchanged; replace is 10% of the
            // population, filled with heavily mutated copies.
            int remove = 2;
            int replace = (int)(Param.NumberOfPopulation * 0.1);

            FirstGeneration();
            for (var iter = 0; iter < Param.NumberOfGenerations; iter++)
            {
                CalcualteAllFitness();

                List<List<int>> newPop = new List<List<int>>();

                // Each pass adds two children; with a population of 100 (replace 10) the loop runs
                // i = 0..86, giving 88 children, plus 2 elites and 10 mutants, for 100.
                for (int i = 0; i < _population.Count - remove - replace; i += 2)
                {
                    KeyValuePair<int, int> parent = NaturalSelection();
                    var (child1, child2) = Crossover(parent.Key, parent.Value);

                    newPop.Add(Mutate(child1));
                    newPop.Add(Mutate(child2));

                }

                // Indices of the current population, ordered by fitness with the best first.
                List<int> bests = _rouletteWheel.Select((key, idx) => new KeyValuePair<double, int>(key, idx)).OrderByDescending(x => x.Key).Select(x => x.Value).ToList();

                for (var i = 0; i < remove; i++)
                {
                    // ToList copies the elite, so the next generation holds its own lists.
                    newPop.Add(_population[bests[i]].ToList());
                }

                for (int i = 0; i < replace; i++)
                {
                    // Chance 1 makes each Mutate call act on genomes longer than 3, so the pick is
                    // reshaped four times.
                    int individum_idx = _random.Next(Param.NumberOfPopulation);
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

        /// <summary>
        /// Produces two children by partially mapped crossover, swapping which parent supplies the
        /// kept segment.
        /// </summary>
        private (List<int>, List<int>) CrossoverPMX(int parent1, int parent2)
        {
            List<int> child1 = PMX(parent1, parent2);
            List<int> child2 = PMX(parent2, parent1);
            return (child1, child2);
        }
        /// <summary>
        /// The child keeps p1 between start and end inclusive and takes p2 elsewhere. A p2 value
        /// already in that segment is replaced by following p1[idx] to p2[idx] until a value
        /// outside the segment appears, so the child stays a permutation.
        /// </summary>
        private List<int> PMX(int parent1, int parent2)
        {
            var p1 = _population[parent1];
            var p2 = _population[parent2];
            var children = new List<int>(p1.Count());
            int start, end;
            do
            {
                // start is drawn in [1, Count/2) and end below Count; pairs are redrawn until
                // start < end.
                start = _random.Next(1, p1.Count() / 2);
                end = _random.Next(p1.Count());
            } while (start >= end);

            for (var i = 0; i < p1.Count; i++)
            {
                children.Add(0);
                if (i < start || end < i)
                {
                    children[i] = p2[i];
                    var idx = p1.IndexOf(children[i], start, end - start + 1);
                    // IndexOf searches from start, which is at least 1, so any hit is positive and
                    // only -1 ends the chain.
                    while (idx > 0)
                    {
                        children[i] = p2[idx];
                        idx = p1.IndexOf(children[i], start, end - start + 1);
                    }
                }
                else
                {
                    children[i] = p1[i];
                }
            }
            return children;
        }


        /// <summary>
        /// Half the time uses the route-aware HaX crossover; otherwise applies greedy crossover to
        /// whole genomes, markers included.
        /// </summary>
        private (List<int>, List<int>) Crossover(int parent1, int parent2)
        {
            if (_random.NextDouble() < 0.5)
            {
                return CrossoverHaX(parent1, parent2);
            }
            var first = _population[parent1];
            var second = _population[parent2];
            List<int> child1 = CrossoverWithDirection(first, second, 0);
            List<int> child2 = CrossoverWithDirection(first, second, 1);
            return (child1, child2);
        }

        

        /// <summary>
        /// Route-preserving crossover: recombines the stops and the route lengths of both parents.
        /// </summary>
        /// <param name="parent1">First parent's index</param>
        /// <param name="parent2">Second parent's index</param>
        /// <returns>child1 and child2 from crossover</returns>
        private (List<int>, List<int>) CrossoverHaX(int parent1, int parent2)
        {
            var first = _population[parent1];
            var second = _population[parent2];
            List<int> subfirst = new List<int>();
            List<int> subsecond = new List<int>();
            List<int> lengths1 = new List<int>();
            List<int> lengths2 = new List<int>();
            // Collects each salesman's stops in marker order 0, -1, ... into one marker-free list
            // and records each route's length.
            for (var i = 0; i < Param.NumberOfSalesmen; i++)
            {
                var subList = GetSalesmanRange(-i, first);
                subfirst.AddRange(subList);
                lengths1.Add(subList.Count());
                subList = GetSalesmanRange(-i, second);
                subsecond.AddRange(subList);
                lengths2.Add(subList.Count());
            }

            // With more than one route the cut falls in [1, Count-1); with two routes Next(1,1)
            // returns 1.
            int crossPoint = lengths1.Count() > 1 ? _random.Next(1, lengths1.Count() - 1) : 1;

            // ABCD EFG HIJKL proceed child 1
            List<int> tmpList = lengths1.GetRange(0, crossPoint);
            // Reversing both halves of the length list reassigns route lengths among salesmen:
            // lengths [3,1,4,2] with cut 2 become [1,3] + [2,4] = [1,3,2,4].
            tmpList.Reverse();
            var sublist = lengths1.GetRange(crossPoint, lengths1.Count - crossPoint);
            sublist.Reverse();
            lengths1 = tmpList;
            lengths1.AddRange(sublist);

            crossPoint = lengths2.Count() > 1 ? _random.Next(1, lengths2.Count() - 1) : 1;

            // ABCD EFG HIJKL proceed child 2
            tmpList = lengths2.GetRange(0, crossPoint);
            tmpList.Reverse();
            sublist = lengths2.GetRange(crossPoint, lengths2.Count - crossPoint);
            sublist.Reverse();
            lengths2 = tmpList;
            lengths2.AddRange(sublist);


            // Both children recombine the same marker-free stop lists; only their length lists
            // differ.
            var child1 = CrossoverWithDirection(subfirst, subsecond, 0);
            var child2 = CrossoverWithDirection(subfirst, subsecond, 1);
            child1.Insert(0, 0);
            child2.Insert(0, 0);
            // Counts the 0 marker just inserted at the front, turning lengths into insertion
            // positions.
            lengths1[0] += 1;
            lengths2[0] += 1;
            // Inserts marker -(i+1) right after salesman i's stops and makes the next length
            // cumulative: lengths [1,3,2,4] become positions 2, 6 and 9, giving
            // [0,a,-1,b,c,d,-2,e,f,-3,g,h,i,j].
            for (var i = 0; i < Param.NumberOfSalesmen - 1; i++)
            {
                child1.Insert(lengths1[i], -i - 1);
                lengths1[i + 1] += lengths1[i] + 1;

                child2.Insert(lengths2[i], -i - 1);
                lengths2[i + 1] += lengths2[i] + 1;
            }
            return (child1, child2);
        }

        /// <summary>
        /// Walks circularly from the cell after the given marker, collecting positive stops until
        /// the next non-positive value; an empty result means two markers are adjacent.
        /// </summary>
        private List<int> GetSalesmanRange(int salesman, List<int> parent)
        {
            List<int> sub = new List<int>();
            var salesmanIdx = parent.IndexOf(salesman);
            salesmanIdx = salesmanIdx + 1 == parent.Count() ? 0 : salesmanIdx + 1;
            while (parent[salesmanIdx] > 0)
            {
                sub.Add(parent[salesmanIdx]);
                salesmanIdx = salesmanIdx + 1 == parent.Count() ? 0 : salesmanIdx + 1;
            }
            return sub;
        }

        /// <summary>
        /// Roulette draw: a point in [0, aggregate) is matched against running sums of 10000 ×
        /// fitness. Fitness values 1 and 3 give slices of 10000 and 30000, so the second is picked
        /// three times as often. Returns -1 only when no slice passes the point, such as when every
        /// fitness is zero.
        /// </summary>
        private int ParentSelection()
        {
            double aggregate = 0;
            var selection = _random.NextDouble() * _fitnessAggregate;
            for (int idx = 0; idx < _rouletteWheel.Count; idx++)
            {
                if (aggregate + (10000 * _rouletteWheel[idx]) > selection)
                {
                    return idx;
                }
                aggregate += 10000 * _rouletteWheel[idx];
            }

            return -1;
        }

        private KeyValuePair<int, int> NaturalSelection()
        {
            var parent1 = ParentSelection();
            var parent2 = ParentSelection();
            // Redraws the second parent until it differs from the first.
            for (; parent2 == parent1; parent2 = ParentSelection()) { }
            return new KeyValuePair<int, int>(parent1, parent2);
        }

        /// <summary>
        /// Splits the circular genome into routes starting at the first marker and returns each
        /// route's distance and load, one entry per marker in order of appearance.
        /// </summary>
        public KeyValuePair<List<double>, List<double>> SubFitness(List<int> solution)
        {
            List<double> subDistances = new List<double>();
            List<double> subWeights = new List<double>();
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

            subDistances.Add(0);
            subWeights.Add(0);

            int loopIndex = zeroIndex;
            int loopCounter = 0;
            // Visits every position once, wrapping around. [3,0,1,2,-1,4] gives route 0 =
            // Cost(0,1)+Cost(1,2)+Cost(2,-1) and the next route = Cost(-1,4)+Cost(4,3)+Cost(3,0).
            while (loopCounter < solution.Count)
            {
                if (solution[loopIndex] <= 0 && loopIndex != zeroIndex)
                {
                    subDistances.Add(0);
                    subWeights.Add(0);
                }

                subDistances[subDistances.Count - 1] +=
                    Param.Cost(solution[loopIndex], solution[(loopIndex + 1) % solution.Count]);
                if (solution[loopIndex] > 0)
                {
                    // Only destinations add load; markers add none.
                    subWeights[subWeights.Count - 1] += Param.Weight(solution[loopIndex]);
                }

                ++loopCounter;
                loopIndex = (loopIndex + 1) % solution.Count;
            }

            return new KeyValuePair<List<double>, List<double>>(subDistances, subWeights);
        }

        /// <summary>
        /// Returns indices ordered by ascending weight; [5,2,9] gives [1,0,2].
        /// </summary>
        public List<int> SortedWeightIndices(List<double> weight) => weight.Select((w, i) => new KeyValuePair<double, int>(w, i)).OrderBy(x => x.Key).Select(x => x.Value).ToList();

        /// <summary>
        /// Below the limit the score falls linearly from 15 at zero to 10 at the limit; at or over
        /// it the score is 10/(excess+1). With limit 100, distance 50 scores 12.5 and 109 scores 1.
        /// </summary>
        private static double NormalizedDistanceSubfitness(double value, double constraint)
        {
            double result = 0;
            if (value < constraint)
            {
                result = (-5 * value / constraint) + 15;
            }
            else
            {
                result = 10 / (value - constraint + 1);
            }

            if (result < 0) return 0;

            return result;
        }
        /// <summary>
        /// Below capacity the score rises from 10 toward 15, so fuller vehicles score higher (load
        /// 80 of 100 scores 14); overloads decay as 10/(excess+1).
        /// </summary>
        private static double NormalizedWeightSubfitness(double value, double constraint)
        {
            double result = 0;
            if (value < constraint)
            {
                result = (5 * value / constraint) + 10;
            }
            else
            {
                result = 10 / (value - constraint + 1);
            }

            if (result < 0) return 0;

            return result;
        }

        /// <summary>
        /// Penalty term for a violated limit: about 1.0 just above the limit, 0.325 at exactly
        /// twice it, and a flat 0.1 beyond.
        /// </summary>
        private static double NormalizeOutlaw(double value, double constraint)
        {
            if (value > 2 * constraint) return 0.1;
            return 0.225 / constraint / constraint * (value - 3 * constraint) * (value - 3 * constraint) + 0.1;
        }


        /// <summary>
        /// Pairs routes with vehicles by rank: the i-th lightest route is checked against the car
        /// at Param.SortedCapacityIndices()[i], for both load and listed range.
        /// </summary>
        public double Fitness(List<int> solution)
        {
            var subFitnesses = SubFitness(solution);
            var distances = subFitnesses.Key;
            List<double> weights = subFitnesses.Value;

            var indexesCapacity = Param.SortedCapacityIndices();
            var indexesWeight = SortedWeightIndices(weights);

            List<double> subfitnesvalues = new List<double>(2 * weights.Count);
            // Each route has two constraints, which bounds the number of possible violations.
            int maxOutlaw = 2 * indexesWeight.Count;
            List<double> outlaws = new List<double>();
            List<double> normDistances = new List<double>();


            for (var i = 0; i < indexesWeight.Count; i++)
            {
                var value = weights[indexesWeight[i]];
                var constraint = Param.Cars[indexesCapacity[i]].LoadCapacity;
                subfitnesvalues.Add(NormalizedWeightSubfitness(value, constraint));
                // Each violation adds its outlaw score scaled by 20/maxOutlaw.
                if (value > constraint) outlaws.Add(NormalizeOutlaw(value, constraint) * 20 / maxOutlaw);
                value = distances[indexesWeight[i]];
                constraint = Param.Cars[indexesCapacity[i]].ListedRange;
                subfitnesvalues.Add(NormalizedDistanceSubfitness(value, constraint));
                normDistances.Add(subfitnesvalues.Last());
                if (value > constraint) outlaws.Add(NormalizeOutlaw(value, constraint) * 20 / maxOutlaw);
            }

            var averageShort = normDistances.Average(x => x);
            // With no violations the result is the squared mean distance score, at least 100 when
            // distances are non-negative and ranges positive.
            if (outlaws.Count == 0) return averageShort * averageShort;
            var averageLong = outlaws.Average(x => x);
            // Otherwise the result is 20 × the share of satisfied constraints plus the mean
            // penalty, at most 20 with positive limits. 4 routes with one violation scoring 1.0
            // give 20×7/8 + 2.5 = 20.
            return 20.0 * (maxOutlaw - outlaws.Count) / maxOutlaw + averageLong;
        }

        /// <summary>
        /// Mutates with probability chance (MutationChance by default); a skipped draw or a genome
        /// of three or fewer elements returns the same list instance, not a copy.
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

            // Half the time the middle segment is reversed in place; otherwise it moves to the
            // front. For [a,b,c,d,e,f] with start 2 and end 4 these give [a,b,d,c,e,f] and
            // [c,d,a,b,e,f].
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
        /// Greedy crossover: starting from a random element of p1, it looks up the current
        /// element's next (dir 1) or previous (dir 0) neighbour in each parent and keeps the
        /// cheaper link, with ties going to p2. Each step removes the current element from both
        /// working copies, so the child is a full permutation; both parents must hold the same
        /// values.
        /// </summary>
        private List<int> CrossoverWithDirection(List<int> p1, List<int> p2, int dir)
        {
            var p1_ = new List<int>(p1);
            var p2_ = new List<int>(p2);
            var rIdx = _random.Next(0, p1.Count());
            var element = p1[rIdx];
            var children = new List<int> { element };
            while (p1_.Count() > 1)
            {
                double minVal1, minVal2;
                int minItem1, minItem2;
                if (dir == 1)
                {
                    minItem1 = NextNode(p1_, element);
                    minItem2 = NextNode(p2_, element);
                    minVal1 = Param.Cost(element, minItem1);
                    minVal2 = Param.Cost(element, minItem2);
                }
                else
                {
                    minItem1 = PreviousNode(p1_, element);
                    minItem2 = PreviousNode(p2_, element);
                    minVal1 = Param.Cost(minItem1, element);
                    minVal2 = Param.Cost(minItem2, element);
                }

                element = minVal1 < minVal2 ? minItem1 : minItem2;
                children.Add(element);
            }
            return children;
        }
        /// <summary>
        /// Returns the element after x, wrapping to the start, and removes x from the list;
        /// crossover relies on that removal.
        /// </summary>
        public int NextNode(List<int> list, int x)
        {
            var index = list.FindIndex(i => i == x);
            var result = index == list.Count() - 1 ? list[0] : list[index + 1];
            list.RemoveAt(index);
            return result;
        }
        /// <summary>
        /// Returns the element before x, wrapping to the end, and removes x from the list.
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
