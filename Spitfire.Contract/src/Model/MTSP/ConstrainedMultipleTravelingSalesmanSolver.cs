/*
 * Routes several cars in two stages. First a genetic classifier splits the nodes into one group
 * per salesman; then MultipleTravelingSalesmenProblem routes each group on its own with a single
 * car. ThreadCaller can run several classifiers in parallel, each on its own Parameters copy, and
 * keeps the fittest one. Solve matches groups to cars by weight rank and capacity rank, and
 * collects dropped destinations into OverflowPackages. It also records cars whose route solve
 * returned false in CarsWithProblem and returns each car's tour as drop-offs keyed by car id.
 * SaveTour writes such tours as rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PointMap;

namespace Spitfire.Contract.Model.MTSP
{
    [Obsolete("Multiple Traveling Salesman Problem is not supported in Spitfire anymore")]
    public class ConstrainedMultipleTravelingSalesmanSolver
    {
        public Parameters Param { get; set; }
        /// <summary>
        /// Filled by Solve with the destinations the per-car solvers removed, passed through the
        /// group's TranslateResult and then Param's.
        /// </summary>
        public List<int> OverflowPackages { get; set; }
        public List<string> Exceptions { get; set; }
        /// <summary>
        /// Ids of cars whose route solve returned false. The list is created only in the
        /// constructor, so entries accumulate across Solve calls.
        /// </summary>
        public List<int> CarsWithProblem;

        public ConstrainedMultipleTravelingSalesmanSolver(Parameters parameters)
        {
            Param = parameters;
            CarsWithProblem = new List<int>();
        }

        /// <summary>
        /// Requires numberOfThreads of at least 1, since solvers[0] is read after the joins.
        /// Returns the solver with the highest BestFoundFitness; on a tie, the one added to the
        /// list first is kept.
        /// </summary>
        private GeneticAlgorithmClassifierMultipleTravelingSalesmanProblem ThreadCaller(int numberOfThreads)
        {
            var solvers = new List<GeneticAlgorithmClassifierMultipleTravelingSalesmanProblem>();
            List<Thread> listThreads = new List<Thread>();
            Random rnd = new Random();
            for (int i = 0; i < numberOfThreads; i++)
            {
                int locali = i; // to keep track of sub ordinary i for each thread, otherwise it send the end item
                Thread newThread = new Thread(() =>
                {
                    var wt = Stopwatch.StartNew();
                    GeneticAlgorithmClassifierMultipleTravelingSalesmanProblem solver;
                    // The lock on Param serializes both the copy and the use of the shared Random,
                    // so each thread gets its own Parameters and its own seed.
                    lock (Param)
                    {
                        solver = new GeneticAlgorithmClassifierMultipleTravelingSalesmanProblem(new Parameters(Param), rnd.Next());
                    }

                    // Solvers are added from several threads, so the list is locked; the order
                    // follows which thread reaches the lock first.
                    lock (solvers)
                    {
                        solvers.Add(solver);
                    }

                    solver.Solve(true);
                    wt.Stop();
                    Console.WriteLine("time to cluster for thread "+locali+": " + wt.ElapsedMilliseconds
                                    + ", fitness: " + solver.BestFoundFitness);
                });
                listThreads.Add(newThread);
                newThread.Start();
            }

            // Joining every thread before reading solvers ensures each Solve call has finished.
            foreach (var t in listThreads)
            {
                t.Join();
            }

            double bestSol = -1;
            var sol = solvers[0];

            foreach (var sover in solvers)
            {
                if (sover.BestFoundFitness > bestSol)
                {
                    bestSol = sover.BestFoundFitness;
                    sol = sover;
                }

            }
            return sol;
        }
        public Dictionary<int, List<DropOff>> Solve(bool threaded = true)
        {
            // return tours for each car in row build
            GeneticAlgorithmClassifierMultipleTravelingSalesmanProblem geneticResult;
            if (threaded)
            {
                geneticResult = ThreadCaller(Param.NumberOfThreads);

            }
            else
            {
                // Unthreaded, the solver works on Param itself rather than on a copy, with seed
                // -1.
                geneticResult = new GeneticAlgorithmClassifierMultipleTravelingSalesmanProblem(Param, -1);
                var wt = Stopwatch.StartNew();
                geneticResult.Solve(true);
                wt.Stop();
                Console.WriteLine("time to cluster: " + wt.ElapsedMilliseconds);
            }
            Console.WriteLine("Found fitness: " + geneticResult.BestFoundFitness);
            var depot = Param.Depot;
            var listResult = new List<int>(geneticResult.BestFoundSolution);
            // split result into groups, each group will be associated with different car
            var listOfNodes = new List<List<int>>();
            // Entries of 0 or below separate the groups. Example with 2 salesmen and
            // [3,0,5,6,-1,7,8]: the first separator is at position 1, group 0 is [5,6], and the
            // last group wraps past the end to give [7,8,3].
            int idx = listResult.FindIndex(x => x <= 0);
            int startBlock = idx;
            for (int i = 0; i < Param.NumberOfSalesmen; i++)
            {
                var candidateList = new List<int>();
                int nextIdx = listResult.FindIndex(idx + 1, x => x <= 0);
                if (nextIdx < 0)
                {
                    candidateList.AddRange(listResult.GetRange(idx + 1, listResult.Count - idx - 1));
                    candidateList.AddRange(listResult.GetRange(0, startBlock));
                }
                else
                {
                    candidateList.AddRange(listResult.GetRange(idx + 1, nextIdx - idx - 1));
                    idx = nextIdx;
                }
                // Node 0 is appended to every group before translation, so each per-car problem
                // includes it.
                candidateList.Add(0);
                List<int> newNodeList = Param.TranslateResult(candidateList);
                listOfNodes.Add(newNodeList);
            }


            // Group i gets the car whose capacity rank equals the rank of group i's weight taken
            // from SubFitness.
            var fetchedW = geneticResult.SubFitness(listResult);
            var listW = fetchedW.Value;
            // X: sorted indices of LoadCapacity
            var sortedWcIndices = geneticResult.SortedWeightIndices(listW);
            var sortedCcIndices = Param.SortedCapacityIndices();

            OverflowPackages = new List<int>();
            var listIds = new List<int>();
            var resultForPackingHub = new List<int>();
            for (int i = 0; i < listOfNodes.Count; i++)
            {
                var singleSalesman = listOfNodes[i];
                // The copy holds only the chosen car and gets
                // 2*NumberOfGenerations/NumberOfSalesmen generations by integer division; for
                // example, 100 generations and 3 salesmen give 66.
                var singleparam = new Parameters(Param) {Cars = new List<Car>(), NumberOfGenerations = 2*Param.NumberOfGenerations/Param.NumberOfSalesmen};
                int candidateCarIndex = sortedCcIndices[sortedWcIndices.FindIndex(x => x == i)];
                listIds.Add(Param.Cars[candidateCarIndex].Id);
                // create singleParam to pass it to solver
                singleparam.Cars.Add(Param.Cars[candidateCarIndex]);
                // The mapper is emptied first, so only this group's InputNodes call fills it.
                singleparam.Mapper.Clear();
                
                singleparam.InputNodes(singleSalesman, depot.Id,hasDepot: true);
                var salesManSolver = new MultipleTravelingSalesmenProblem(singleparam);
                
                var wt = Stopwatch.StartNew();
                bool isComplete = salesManSolver.Solve(true);
                wt.Stop();
                Console.WriteLine("time to solve this salesman: " + wt.ElapsedMilliseconds);
                var totalW = salesManSolver.WeightDistanceAfterRemove(salesManSolver.BestFoundSolution, 0, 0);
                OverflowPackages.AddRange(singleparam.TranslateResult(salesManSolver.RemovedDestinations));
                var curList = salesManSolver.BestFoundSolution;
                Console.WriteLine("carid " + candidateCarIndex + ": Load = " + totalW.Key + ", Distance = " +
                              totalW.Value + ", Count = " + curList.Count + ", dropped = " +
                              salesManSolver.RemovedDestinations.Count);
                // satisfying requirements (0 is end 0 is start includes all repeated 0s)
                var listForPackingHub = new List<int>();
                int offsetZero = curList.FindLastIndex(k => k == 0); // use the largest index
                // Rotates the route to start at its last 0; for example, [0,4,0,7,9] becomes
                // [0,7,9,0,4]. This makes every group's block in resultForPackingHub open with a
                // 0.
                listForPackingHub.AddRange(curList.GetRange(offsetZero, curList.Count - offsetZero));
                listForPackingHub.AddRange(curList.GetRange(0, offsetZero));
                resultForPackingHub.AddRange(singleparam.TranslateResult(listForPackingHub));
                if (!isComplete)
                {
                    CarsWithProblem.Add(Param.Cars[candidateCarIndex].Id);
                }
            }
            // update overflow
            var translatedResult = Param.TranslateResult(OverflowPackages);
            OverflowPackages = translatedResult;
            Console.WriteLine("Number of overflow packages: " + OverflowPackages.Count);
            var tour = new Dictionary<int, List<DropOff>>();
            var resultForHub = Param.TranslateResult(resultForPackingHub);
            // Walks the group-level list and the Param-translated list in step. Each entry of 0 or
            // below closes the previous car's list with Param.Depot and opens the next car's list
            // in listIds order. The first entry must be 0 or below, which the rotation above
            // provides; otherwise curCarPos would still be -1.
            int curCarPos = -1;
            var listIntersections = Param.DropOffs.Select(d => d.Value).ToList();
            for (int i = 0; i < resultForHub.Count; i++)
            {
                if (resultForPackingHub[i] <= 0) // if 0  it is depot
                {
                    if(curCarPos!=-1) tour[listIds[curCarPos]].Add(Param.Depot);
                    curCarPos++;
                    tour.Add(listIds[curCarPos], new List<DropOff>());
                }
                int j = resultForHub[i];
                // Negative indices are clamped to 0 before they index listIntersections.
                j = j < 0 ? 0 : j;
                tour[listIds[curCarPos]].Add(listIntersections[j]);
            }
            tour[listIds[curCarPos]].Add(Param.Depot);
            // The returned entries are ordered by car id, each with a fresh list.
            return tour.Keys.OrderBy(id => id).ToList().ToDictionary(id => id, id => new List<DropOff>(tour[id]));
        }

        /// <summary>
        /// Numbers the rows from 1 within each tour and writes all tours in a single ToCSVFile
        /// call.
        /// </summary>
        public void SaveTour(string filename, Dictionary<int, List<DropOff>> tour)
        {
            var listPrintTour = new List<TourPrint>();
            foreach (var t in tour)
            {
                int row = 1;
                listPrintTour.AddRange(t.Value.Select(dropOff => new TourPrint(t.Key, row++, dropOff.Id, dropOff.XCoord, dropOff.YCoord, dropOff.Weight)));
            }
            listPrintTour.ToCSVFile(' ',',',filename, true);
        }
        /// <summary>
        /// One output row per drop-off.
        /// </summary>
        private class TourPrint
        {
            public int TourId { get; set; }
            public int Row { get; set; }
            public int DropOffId { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public double Weight { get; set; }

            public TourPrint(int tourId,int row, int dropOffId, double x, double y, double weight)
            {
                TourId = tourId;
                Row = row;
                DropOffId = dropOffId;
                X = x;
                Y = y;
                Weight = weight;
            }
        }
    }
}
