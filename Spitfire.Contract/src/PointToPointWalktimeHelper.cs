/*
 * Builds walk-time tables between points and stops, and single walk routes. Each uses either a
 * walk-only road graph searched with MultipleDestinationDijkstra or straight-line walk estimates
 * from walk speed and off-network variance. The public table builders first store the caller's
 * notifier in static state. StopToStopsWalkTime and ODToStopsWalkTime hand off to
 * PointToPointsWalkTimeMultiThread, which finds candidate stops per target, searches them in
 * parallel and can cache the graph per PointToPointType. The routing overload of RouteFinder later
 * reads that cached graph, so a road route of a type needs an earlier table run that saved it.
 * DRTCalculation computes drop-off times, and UpdateOriginToStopUsingDRT merges them into
 * origin-to-stop tables, keeping the lower time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Core.Extensions;
using PointMap.Delegates;
using PointMap.Geometry;
using PointMap.Memory;

namespace Spitfire.Contract
{
    [Serializable]
    public static class PointToPointWalktimeHelper
    {
        /// <summary>
        /// The four base members take the values 0 to 3, and every other member is an alias of one
        /// of them. A switch case or comparison on a base member therefore also matches its
        /// aliases; for example, BothStop equals DestinationToStop. Because several names share
        /// each value, ToString is not tied to one particular name, and that string is written into
        /// route descriptions and progress messages.
        /// </summary>
        public enum PointToPointType
        {
            OriginToStop,
            StopToStop,
            DestinationToStop,
            OriginToDestination,
            OneToMany = OriginToStop,
            OneToOneSymmetricAll = StopToStop,
            ManyToOneInverse = DestinationToStop,
            DestinationStop = OriginToStop,
            OriginStop = StopToStop,
            BothStop = DestinationToStop,
            OneToOne = OriginToDestination
        }

        /// <summary>
        /// A single instance is reused for every progress callback. NotifierMethod overwrites its
        /// fields and passes the same object each time, so a notifier that keeps the reference will
        /// see later values.
        /// </summary>
        private static ProgressNotifierParams _progressparams = new ProgressNotifierParams();

        /// <summary>
        /// Graphs cached per PointToPointType by the table builders when saving is requested, and
        /// set to null when it is not. GetDijkstraGraph and the routing overload of RouteFinder
        /// read them back. Only OriginToDestinationWalkTime writes _originToDestination; the other
        /// three are written by PointToPointsWalkTimeMultiThread.
        /// </summary>
        private static DijkstraGraph _originToStop;
        private static DijkstraGraph _stopToStop;
        private static DijkstraGraph _destinationToStop;
        private static DijkstraGraph _originToDestination;
        /// <summary>
        /// Receives every progress report. Each public table builder replaces it on entry, while
        /// PointToPointsWalkTimeMultiThread replaces it only when it is given a non-null notifier.
        /// </summary>
        private static ProgressNotifier _notifier;

        /// <summary>
        /// Returns a one-item walk route that carries the given time unchanged as its walk time. No
        /// distance is computed, so Distance keeps its default.
        /// </summary>
        public static List<PTRouteItem> RouteFinder(PrivoraPoint origin, PointToPointType type, double time)
        {
            return new List<PTRouteItem>()
                   {
                       new PTRouteItem()
                       {
                           Description = type.ToString(),
                           JourneyType = JourneyType.Walk,
                           Point = origin,
                           WalkTime = time
                       }
                   };
        }

        /// <summary>
        /// Outside PTRoad accessibility, it returns one straight-line walk item with distance and a
        /// walk time. It does the same for a stop-to-stop interchange when the road network is not
        /// to be used for internal interchanges. Otherwise it runs a one-origin, one-destination
        /// search on the graph cached for the type. That needs an earlier table run that saved the
        /// graph, because GetDijkstraGraph returns null when none is cached.
        /// </summary>
        public static List<PTRouteItem> RouteFinder(PrivoraPoint origin, PrivoraPoint destination, PointToPointType type, PTCalculationParams cp, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (cp.AccessibilityType != AccessibilityType.PTRoad ||
                (cp.AccessibilityType == AccessibilityType.PTRoad && type == PointToPointType.StopToStop && cp.UseRoadNetworkForInternalInterchange == false))
            {
                return new List<PTRouteItem>()
                       {
                           new PTRouteItem()
                           {
                               Description = type.ToString(),
                               Distance = origin.Distance(destination),
                               JourneyType = JourneyType.Walk,
                               Point = origin,
                               WalkTime =
                                   origin.WalkTime(destination, cp.WalkVarianceWhenNotOnNetwork, cp.WalkSpeed)
                           }
                       };
            }

            var graph = GetDijkstraGraph(type);
            // The flag is set on the parameters of the shared cached graph and stays set for every
            // later use of that graph.
            graph.CalculationParams.SaveDijkstra = true;
            // Only the first result is read. With a single origin and a single destination, its
            // Route items are converted into walk items.
            return
                ConvertMDitemToPTitem(
                                      MultipleDestinationDijkstra.MultiThreadCalc(graph,
                                                                                  new List<PrivoraPoint>() {origin},
                                                                                  new List<PrivoraPoint>() {destination},
                                                                                  null, cancellationToken: cancellationToken).First().Route.ToList());
        }


        /// <summary>
        /// Maps each network route item to a walk-travel item, taking the item's Cost as the walk
        /// time. Distance and JourneyType are not set, unlike the straight-line item built in
        /// RouteFinder.
        /// </summary>
        private static List<PTRouteItem> ConvertMDitemToPTitem(IEnumerable<MDRouteItem> list)
        {
            return list.Select(l => new PTRouteItem()
                                    {
                                        JourneyBreakDown = JourneyBreakDown.WalkTravel, 
                                        Point = l.Point, 
                                        WalkTime = l.Cost,
                                        Description = l.Description
                                    }).ToList();
        }

        /// <summary>
        /// Returns the graph cached for the type, or null when the last run for that type did not
        /// save one. Aliases resolve through their base member's case, so only numeric values
        /// outside 0 to 3 reach the exception.
        /// </summary>
        public static DijkstraGraph GetDijkstraGraph(PointToPointType type)
        {
            switch (type)
            {
                case PointToPointType.OriginToStop:
                    return _originToStop;
                case PointToPointType.StopToStop:
                    return _stopToStop;
                case PointToPointType.DestinationToStop:
                    return _destinationToStop;
                case PointToPointType.OriginToDestination:
                    return _originToDestination;
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }

        /// <summary>
        /// Passes the stop list as both sources and targets, with MaxInternalConnectionDistance as
        /// the radius and no cap on the number of neighbours. The road graph is used only under
        /// PTRoad accessibility with the road network enabled for internal interchanges; otherwise
        /// straight-line walk times are stored. Whether the graph is cached follows
        /// cp.SaveDijkstra, and both levels of the result are keyed by stop id.
        /// </summary>
        public static Dictionary<int, Dictionary<int, double>> StopToStopsWalkTime(PTCalculationParams cp,
                                                                                 Dictionary<string, PrivoraFeature> features,
                                                                                 List<Stop> stops,
                                                                                 int progressStart,
                                                                                 int progressSlice,
                                                                                 int currentStep,
                                                                                 int totalSteps,
                                                                                 ProgressNotifier notifier,
                                                                                 CancellationToken cancellationToken = default(CancellationToken))
        {
            // Stored before delegating because the call below passes no notifier of its own, so
            // its progress goes to this one.
            _notifier = notifier;
            return PointToPointsWalkTimeMultiThread(new RoadCalculationParams()
                                                    {
                                                        AccessibilityType = AccessibilityType.WalkOnly,
                                                        CalculationType = CalculationType.FastestPath,
                                                        WalkVarianceWhenNotOnNetwork = cp.WalkVarianceWhenNotOnNetwork,
                                                        WalkSpeed = cp.WalkSpeed,
                                                        NormalizeRoads = cp.NormalizeRoads,
                                                        ReturnAccessibleResultOnly = true,
                                                    },
                                                    features,
                                                    cp.AccessibilityType == AccessibilityType.PTRoad && cp.UseRoadNetworkForInternalInterchange,
                                                    cp.MaxInternalConnectionDistance,
                                                    stops,
                                                    PointToPointType.StopToStop,
                                                    int.MaxValue,
                                                    cp.SaveDijkstra,
                                                    progressStart,
                                                    progressSlice,
                                                    currentStep,
                                                    totalSteps,
                                                    cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Builds walk times from each given point to its nearby stops for the given type. Under
        /// PTRoad it searches the walk road graph within
        /// MaxConnectionDistanceToFirstStopInPTRoadWhenWeAreInRoad and keeps at most
        /// MaxNumberOfFirstStops stops per point. Otherwise it uses straight-line times within
        /// MaxExternalConnectionDistance with no cap on the count. Outer keys are point ids and
        /// inner keys are stop ids.
        /// </summary>
        public static Dictionary<int, Dictionary<int, double>> ODToStopsWalkTime(PTCalculationParams cp,
                                                                               Dictionary<string, PrivoraFeature> features,
                                                                               PrivoraPoint[] points,
                                                                               List<Stop> stops,
                                                                               PointToPointType type,
                                                                               int progressStart,
                                                                               int progressSlice,
                                                                               int currentStep,
                                                                               int totalSteps,
                                                                               ProgressNotifier notifier,
                                                                               CancellationToken cancellationToken = default(CancellationToken))
        {
            _notifier = notifier;
            return PointToPointsWalkTimeMultiThread(new RoadCalculationParams()
                                                    {
                                                        MaxExternalConnectionDistance = cp.MaxExternalConnectionDistance,
                                                        AccessibilityType = AccessibilityType.WalkOnly,
                                                        CalculationType = CalculationType.FastestPath,
                                                        WalkVarianceWhenNotOnNetwork = cp.WalkVarianceWhenNotOnNetwork,
                                                        WalkSpeed = cp.WalkSpeed,
                                                        NormalizeRoads = cp.NormalizeRoads,
                                                        ReturnAccessibleResultOnly = true,
                                                    },
                                                    features,
                                                    cp.AccessibilityType == AccessibilityType.PTRoad,
                                                    cp.AccessibilityType == AccessibilityType.PTRoad
                                                        ? cp.MaxConnectionDistanceToFirstStopInPTRoadWhenWeAreInRoad
                                                        : cp.MaxExternalConnectionDistance,
                                                    stops,
                                                    type,
                                                    cp.AccessibilityType == AccessibilityType.PTRoad ? cp.MaxNumberOfFirstStops : int.MaxValue,
                                                    cp.SaveDijkstra,
                                                    progressStart,
                                                    progressSlice,
                                                    currentStep,
                                                    totalSteps,
                                                    points,
                                                    cancellationToken: cancellationToken);
        }

        /// <summary>
        /// Each array entry's Key is treated as the target and its Value as the candidate points
        /// searched toward it. Results are stored under the Key's id, then under the origin id,
        /// with times divided by 60. A pair beyond the distance limit gets cp.IgnoreValue instead
        /// of a time. Under PTRoad a road graph is searched per entry and cached as the
        /// OriginToDestination graph when saveGraph is true, or cleared otherwise. The
        /// straight-line branch leaves that cache untouched.
        /// </summary>
        public static Dictionary<int, Dictionary<int, double>> OriginToDestinationWalkTime(PTCalculationParams cp,
                                                                                         bool saveGraph,
                                                                                         Dictionary<string, PrivoraFeature> features,
                                                                                         KeyValuePair<PrivoraPoint, List<PrivoraPoint>>[] limiteNumberOfDestinationPerEachOrigin,
                                                                                         int progressStart,
                                                                                         int progressSlice,
                                                                                         int step,
                                                                                         int totalSteps,
                                                                                         ProgressNotifier notifier,
                                                                                         bool hasInternalNotifier = true,
                                                                                         CancellationToken cancellationToken = default(CancellationToken))
        {
            _notifier = notifier;
            // Concurrent dictionaries because rows and values are added from parallel iterations.
            // They are copied to plain dictionaries before returning.
            var pointToPointWalkTime = new ConcurrentDictionary<int, ConcurrentDictionary<int, double>>();

            // Guards the shared counter cnt together with the progress call, so each finished
            // entry reports its own index.
            var notifierLock = new object();
            var cnt = 0;
            var total = limiteNumberOfDestinationPerEachOrigin.Length;

            if (cp.AccessibilityType == AccessibilityType.PTRoad)
            {
                // The graph is built from cp.Origins and cp.Destinations rather than from the
                // array's points. Its construction reports progress over the fixed range 0 to 50,
                // independent of progressStart.
                var graph = MultipleDestinationDijkstra.MakeGraph(new RoadCalculationParams()
                                                                  {
                                                                      AccessibilityType = AccessibilityType.WalkOnly,
                                                                      CalculationType = CalculationType.FastestPath,
                                                                      WalkVarianceWhenNotOnNetwork = cp.WalkVarianceWhenNotOnNetwork,
                                                                      WalkSpeed = cp.WalkSpeed,
                                                                      NormalizeRoads = cp.NormalizeRoads,
                                                                      MaxConcurrentProccess = cp.MaxConcurrentProccess,
                                                                      ReturnAccessibleResultOnly = true
                                                                  },
                                                                  features,
                                                                  cp.Origins, cp.Destinations, _notifier, hasInternalNotifier, 0f, 50f, cancellationToken);
                // Runs one iteration per entry, bounded by the concurrency setting on the graph's
                // parameters. Stop keeps further iterations from starting, but the iteration that
                // called it still carries on through the search below.
                var results = Parallel.ForEach(limiteNumberOfDestinationPerEachOrigin, new ParallelOptions() {MaxDegreeOfParallelism = graph.CalculationParams.MaxConcurrentProccess}, (originsPerDestination, loopState) =>
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            loopState.Stop();
                        }

                        // Creates the Key's row up front, so every entry appears in the result
                        // even when it gets no values. GetOrAdd keeps the existing row when a Key
                        // id repeats.
                        pointToPointWalkTime.GetOrAdd(originsPerDestination.Key.Id, new ConcurrentDictionary<int, double>());
                        try
                        {
                            // Candidates farther from the Key in straight line than the PTRoad
                            // first-stop limit are dropped before the search. The same limit is
                            // applied again below to the network journey distance.
                            var mdResults = MultipleDestinationDijkstra.MultiThreadCalc(graph,
                                                                                        originsPerDestination.Value.Where(p => p.Distance(originsPerDestination.Key) < cp.MaxConnectionDistanceToFirstStopInPTRoadWhenWeAreInRoad).ToList(),
                                                                                        new List<PrivoraPoint>() { originsPerDestination.Key }).ToList();

                            // Each result is stored under its origin id. The value is
                            // cp.IgnoreValue when the network journey is longer than the limit;
                            // otherwise it is TotalJourneyTime divided by 60, so 900 becomes 15.
                            // GetOrAdd keeps the first value when an origin id repeats.
                            mdResults.ForeachWithCancellation(walkTime =>
                                                              {
                                                                  pointToPointWalkTime[originsPerDestination.Key.Id].
                                                                      GetOrAdd(walkTime.OriginId,
                                                                               walkTime.TotalJourneyDistance > cp.MaxConnectionDistanceToFirstStopInPTRoadWhenWeAreInRoad
                                                                                   ? cp.IgnoreValue
                                                                                   : walkTime.TotalJourneyTime / 60d);
                                                              },
                                                              cancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                loopState.Stop();
                            }
                        }

                        // cnt++ supplies the index from before the increment, while the percentage
                        // uses the incremented count with integer arithmetic. For example, with
                        // progressStart 20, progressSlice 30 and total 4, the first finished entry
                        // reports 20 + 1*30/4 = 27. The step is fixed at 2 of 7.
                        lock (notifierLock)
                        {
                            NotifierMethod(new ProgressNotifierParams(cnt++, 2, String.Format("Making Graph: {0}", PointToPointType.OriginToDestination), progressStart + cnt * progressSlice / total, total, 7));
                        }
                    });

                // A loop that was stopped reports IsCompleted as false. This line then turns a
                // cancelled run into OperationCanceledException instead of returning partial rows
                // and touching the cache.
                if (!results.IsCompleted)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                if (saveGraph)
                    _originToDestination = graph;
                else
                    _originToDestination = null;
            }
            else
            {
                // Straight-line branch: no graph is built, and parallelism is taken directly from
                // cp.MaxConcurrentProccess.
                var results1 = Parallel.ForEach(limiteNumberOfDestinationPerEachOrigin, new ParallelOptions() {MaxDegreeOfParallelism = cp.MaxConcurrentProccess}, (originsPerDestination, loopState) =>
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            loopState.Stop();
                        }
                        pointToPointWalkTime.GetOrAdd(originsPerDestination.Key.Id, new ConcurrentDictionary<int, double>());
                        try
                        {
                            originsPerDestination.Value.ToList()
                                                 .ForeachWithCancellation(origin =>
                                                                          {
                                                                              // Candidates farther than
                                                                              // MaxExternalConnectionDistance in straight line get
                                                                              // cp.IgnoreValue. The others get the walk time from
                                                                              // speed and off-network variance, divided by 60 as
                                                                              // in the road branch.
                                                                              pointToPointWalkTime[originsPerDestination.Key.Id].
                                                                                  GetOrAdd(origin.Id,
                                                                                           origin.Distance(originsPerDestination.Key) > cp.MaxExternalConnectionDistance
                                                                                               ? cp.IgnoreValue
                                                                                               : origin.WalkTime(originsPerDestination.Key, cp.WalkVarianceWhenNotOnNetwork, cp.WalkSpeed) / 60d);
                                                                          },
                                                                          cancellationToken);
                        }
                        catch (OperationCanceledException)
                        {
                            if (cancellationToken.IsCancellationRequested)
                            {
                                loopState.Stop();
                            }
                        }
                        lock (notifierLock)
                        {
                            NotifierMethod(new ProgressNotifierParams(cnt++, 2, String.Format("Making Graph: {0}", PointToPointType.OriginToDestination), progressStart + cnt * progressSlice / total, total, 7));
                        }
                    });
                if (!results1.IsCompleted)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            // Copies the concurrent rows into plain nested dictionaries with the same keys.
            var result = pointToPointWalkTime.ToDictionary(d => d.Key, d => d.Value.ToDictionary(dd => dd.Key, dd => dd.Value));
            Memory.ReEvaluateWorkingSet();
            return result;
        }

        /// <summary>
        /// For each destination, finds the array entry whose Key id matches and collects the union
        /// of the stop ids listed in originToStops for that entry's points. For example, if
        /// destination 5's entry lists points 1 and 2, with originToStops[1] = {10, 11} and
        /// originToStops[2] = {11, 12}, the result maps 5 to {10, 11, 12}. It throws when a
        /// destination has no entry, when a point is missing from originToStops, or when a
        /// destination id repeats.
        /// </summary>
        public static Dictionary<int, HashSet<int>> FindOriginStopWhichAreRelatedToSpecificDestination(
                List<PrivoraPoint> destinations,
                KeyValuePair<PrivoraPoint, List<PrivoraPoint>>[] limiteNumberOfDestinationPerEachOrigin,
                Dictionary<int, HashSet<int>> originToStops, 
                CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = new Dictionary<int, HashSet<int>>();
            destinations.ForeachWithCancellation(destination =>
                                                 {
                                                     result.Add(destination.Id, new HashSet<int>());
                                                     limiteNumberOfDestinationPerEachOrigin.First(l => l.Key.Id == destination.Id).Value.Select(origin => originToStops[origin.Id].ToList())
                                                                                           .ForeachWithCancellation(stops =>
                                                                                                                    {
                                                                                                                        stops.ForeachWithCancellation(s =>
                                                                                                                                                      {
                                                                                                                                                          if (!result[destination.Id].Contains(s))
                                                                                                                                                          {
                                                                                                                                                              result[destination.Id].Add(s);
                                                                                                                                                          }
                                                                                                                                                      }, cancellationToken);
                                                                           }, cancellationToken);
                                                 }, cancellationToken);

            return result;
        }

        /// <summary>
        /// An empty route array returns an empty table. Otherwise DRTCalculationHelper supplies the
        /// initial origin-to-drop-off table. For each route with a stop id, only origins whose row
        /// already holds that stop are recomputed, and the new time replaces the row's value. The
        /// same table instance is returned, updated in place; routes without a stop id leave it
        /// unchanged.
        /// </summary>
        public static Dictionary<int, Dictionary<int, double>> DRTCalculation(Dictionary<string, PrivoraFeature> features,
                                                                       DRTRoute[] routes,
                                                                       List<PrivoraPoint> origins,
                                                                       int progressStart,
                                                                       int progressSlice,
                                                                       int step,
                                                                       int totalSteps,
                                                                       ProgressNotifier notifier,
                                                                       CancellationToken cancellationToken = default(CancellationToken))
        {
            if (routes.Any() == false)
                return new Dictionary<int, Dictionary<int, double>>();

            var originToDropOffPoints = DRTCalculationHelper.InitiateOriginToDropOffPoints(routes, origins,
                                                                                           cancellationToken);
            // A snapshot of road speeds is taken because each drop-off time calculation changes
            // the feature speeds. It is used to restore them after every route. The numbered car
            // fields are copied from their own values.
            var featuresSpeeds = features.ToDictionary(f => f.Key, f => new RoadTypeSpeed()
                                                                                   {
                                                                                       CarSpeed = f.Value.CarSpeed,
                                                                                       ReverseCarSpeed =
                                                                                           f.Value.ReverseCarSpeed,

                                                                                       Car2 = f.Value.Car2,
                                                                                       RevCar2 = f.Value.RevCar2,
                                                                                       Car3 = f.Value.Car3,
                                                                                       RevCar3 = f.Value.RevCar3,
                                                                                       Car4 = f.Value.Car4,
                                                                                       RevCar4 = f.Value.RevCar4,
                                                                                       Car5 = f.Value.Car5,
                                                                                       RevCar5 = f.Value.RevCar5,
                                                                                       Car6 = f.Value.Car6,
                                                                                       RevCar6 = f.Value.RevCar6
                                                                                   });

            // Routes are handled one after another. Each route's time calculation changes the
            // shared feature speeds, which are restored before the next route runs.
            routes.Where(r => r.StopId.HasValue).ForeachWithCancellation(route =>
                                                                         {
                                                                             // Maps each selected origin id to itself and serves
                                                                             // only as a lookup set of the origins whose row
                                                                             // lists this route's stop.
                                                                             var originToDropOffPoint =
                                                                                 originToDropOffPoints.Where(
                                                                                                             o =>
                                                                                                             o.Value.Keys.
                                                                                                               Contains(route
                                                                                                                            .
                                                                                                                            StopId
                                                                                                                            .
                                                                                                                            Value))
                                                                                                      .Select(o => o.Key)
                                                                                                      .ToDictionary(
                                                                                                                    o => o,
                                                                                                                    o => o);
                                                                             DRTCalculationHelper.CalculateODTime(origins.Where(o => originToDropOffPoint.ContainsKey(o.Id)).ToArray(), route, features,notifier, cancellationToken)
                                                                                     .ForeachWithCancellation(originJourney =>
                                                                                                              {
                                                                                                                  // The result's key is used as an origin id into the
                                                                                                                  // table, and the stop's value is replaced without
                                                                                                                  // comparison. A later route with the same stop id
                                                                                                                  // therefore overwrites an earlier one.
                                                                                                                  originToDropOffPoints[originJourney.Key][route.StopId.Value] = originJourney.Value;
                                                                                                              }, cancellationToken);
                                                                             // Restores the snapshot, so the next route starts
                                                                             // from the original speeds rather than those left by
                                                                             // this calculation.
                                                                             DRTCalculationHelper.ResetFeaturesSpeeds(features, featuresSpeeds, cancellationToken);
                                                                         }, cancellationToken);

            return originToDropOffPoints;
        }

        /// <summary>
        /// Merges DRT times into originToStops in place, keeping the smaller time per stop and
        /// adding stops the row lacks. For example, walk 12 against DRT 8 becomes 8, while walk 5
        /// against DRT 8 stays 5. Origins without a row in originToStops are skipped, so no new
        /// origin rows are created.
        /// </summary>
        public static void UpdateOriginToStopUsingDRT(Dictionary<int, Dictionary<int, double>> originToStops,
                                                      Dictionary<int, Dictionary<int, double>> originToDRTDropOffPoints,
                                                      CancellationToken cancellationToken = default(CancellationToken))
        {
            originToDRTDropOffPoints.ForeachWithCancellation(origin =>
                                                             {
                                                                 if (originToStops.ContainsKey(origin.Key))
                                                                 {
                                                                     origin.Value.ForeachWithCancellation(stop =>
                                                                                                          {
                                                                                                              if (originToStops[origin.Key].ContainsKey(stop.Key))
                                                                                                              {
                                                                                                                  if (originToStops[origin.Key][stop.Key] > originToDRTDropOffPoints[origin.Key][stop.Key])
                                                                                                                  {
                                                                                                                      originToStops[origin.Key][stop.Key] = originToDRTDropOffPoints[origin.Key][stop.Key];
                                                                                                                  }
                                                                                                              }
                                                                                                              else
                                                                                                              {
                                                                                                                  originToStops[origin.Key].Add(stop.Key,
                                                                                                                                               originToDRTDropOffPoints[origin.Key][stop.Key]);
                                                                                                              }
                                                                                                          }, cancellationToken);
                                                                 }
                                                             },cancellationToken);
        }

        /// <summary>
        /// Targets are the given points, or the stops themselves when points is null. Each target's
        /// candidate stops come from FindaPointNeighboursStopsMultiThread. With isRoadBase it
        /// builds a graph over stops and targets, searches targets in parallel in spatially
        /// separated batches, keeps results within maxP2PDistance, and may cache the graph for the
        /// type. Otherwise it stores straight-line walk times to every candidate. Times are stored
        /// as returned, without the division by 60 used in OriginToDestinationWalkTime.
        /// </summary>
        public static Dictionary<int, Dictionary<int, double>> PointToPointsWalkTimeMultiThread(RoadCalculationParams cp,
                                                                                              Dictionary<string, PrivoraFeature> features,
                                                                                              bool isRoadBase, int maxP2PDistance,
                                                                                              List<Stop> stops,
                                                                                              PointToPointType type,
                                                                                              int maxNumberOfNeighbours,
                                                                                              bool saveGraph,
                                                                                              float progressStart,
                                                                                              float progressSlice,
                                                                                              int currentStep,
                                                                                              int totalSteps,
                                                                                              IEnumerable<PrivoraPoint> points = null,
                                                                                              CancellationToken cancellationToken = default(CancellationToken),
                                                                                              ProgressNotifier notifier = null,
                                                                                              bool hasInternalNotifier = true)
        {
            if (notifier != null)
            {
                _notifier = notifier;
            }

            // Overwrites each caller-owned Stop's Id with its StopId. The code below mixes
            // OriginId and StopId as the same key, which depends on this step.
            stops.ForeachWithCancellation(s => s.Id = s.StopId, cancellationToken);

            var destinations = points != null ? points.ToArray() : stops.ToArray();
            var pointToPointWalkTime = new Dictionary<int, Dictionary<int, double>>();
            // Splits the progress range between the phases. With progressStart 0 and progressSlice
            // 100 on the road path, the neighbour search takes 0 to 10, graph building 10 to 60,
            // and the batched searches the remaining 40 from 60. On the straight-line path the
            // neighbour search takes the first half.
            var subStp1 = progressSlice / 2;
            var subStp2 = isRoadBase ? progressSlice / 10 : progressSlice / 2;
            // maxP2PDistance is the neighbour radius and maxNumberOfNeighbours caps the count. The
            // lists come back keyed by target id.
            var neighboursStops = FindaPointNeighboursStopsMultiThread(destinations.ToArray(), stops, maxP2PDistance, type, maxNumberOfNeighbours, progressStart, subStp2, currentStep, totalSteps, cp.MaxConcurrentProccess, cancellationToken);
            progressStart = progressStart + subStp2;
            progressSlice = progressSlice - subStp2;

            if (isRoadBase)
            {
                var graph = MultipleDestinationDijkstra.MakeGraph(cp, features, stops.Cast<PrivoraPoint>().ToList(),destinations.ToList(), _notifier, hasInternalNotifier, progressStart, subStp1, cancellationToken);
                progressStart = progressStart + subStp1;
                progressSlice = progressSlice - subStp1;
                // Every target gets an empty row up front, so targets without valid results still
                // appear. The parallel loop then only writes into existing rows and never changes
                // the outer dictionary.
                var remainingPoints = new HashSet<PrivoraPoint>(destinations);
                remainingPoints.ForeachWithCancellation(remainingPoint =>
                                                        {
                                                            pointToPointWalkTime.Add(remainingPoint.Id, new Dictionary<int, double>());
                                                        }, cancellationToken);

                // Greedy batching. Each pass starts from a remaining target and adds targets whose
                // straight-line distance to every point already in the batch is at least 2.01
                // times maxP2PDistance. With a radius of 500, members are at least 1005 apart, so
                // a stop within 500 of one member is more than 500 from every other. The batch is
                // then removed, so each pass shrinks the remaining set.
                var activePointsList = new List<List<PrivoraPoint>>();
                while (remainingPoints.Count > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var activePoints = new List<PrivoraPoint>() { remainingPoints.First() };
                    remainingPoints.Where(point => activePoints.Any(s => s.Distance(point) < 2.01 * maxP2PDistance) == false)
                                   .ForeachWithCancellation(point => activePoints.Add(point),
                                                            cancellationToken);

                    remainingPoints.RemoveWhere(activePoints.Contains);
                    activePointsList.Add(activePoints);
                }
                var cnt = 0;
                var total = activePointsList.Count;
                // Batches run in parallel, up to the graph's concurrency setting.
                var result = Parallel.ForEach(activePointsList, new ParallelOptions() { MaxDegreeOfParallelism = graph.CalculationParams.MaxConcurrentProccess }, (activePoints, loopState) =>
                                                                          {
                                                                              if (cancellationToken.IsCancellationRequested)
                                                                              {
                                                                                  loopState.Stop();
                                                                              }

                                                                              // The candidate stops of all batch members are
                                                                              // joined into one origin list, so one search covers
                                                                              // the whole batch.
                                                                              var neighboursStopsList = new List<PrivoraPoint>();
                                                                              foreach (var point in activePoints)
                                                                              {
                                                                                  if (cancellationToken.IsCancellationRequested)
                                                                                  {
                                                                                      loopState.Stop();
                                                                                  }

                                                                                  neighboursStopsList.AddRange(neighboursStops[point.Id]);
                                                                              }

                                                                              try
                                                                              {
                                                                                  var mdResults = MultipleDestinationDijkstra.MultiThreadCalc
                                                                                      (graph, neighboursStopsList, activePoints, 
                                                                                          cancellationToken:cancellationToken);

                                                                                  // Results with time double.MaxValue are treated as
                                                                                  // unreachable and dropped. So are network paths
                                                                                  // longer than maxP2PDistance, even though the stop
                                                                                  // lay within that radius in straight line.
                                                                                  var validMdResults =
                                                                                      mdResults.Where(r => r.TotalJourneyTime < double.MaxValue && r.TotalJourneyDistance <= maxP2PDistance).ToArray();
                                                                                  foreach (var point in activePoints)
                                                                                  {
                                                                                      if (cancellationToken.IsCancellationRequested)
                                                                                      {
                                                                                          loopState.Stop();
                                                                                      }

                                                                                      // Each target belongs to exactly one batch, so only
                                                                                      // one iteration writes its row. Add throws if one
                                                                                      // target receives two results from the same stop id.
                                                                                      var destinationMDResults = validMdResults.Where(r => r.DestinationId == point.Id).ToList();
                                                                                      destinationMDResults.ForeachWithCancellation(walkTime =>
                                                                                                                                   {
                                                                                                                                       pointToPointWalkTime[point.Id].Add(
                                                                                                                                           walkTime.OriginId,
                                                                                                                                           walkTime.TotalJourneyTime);
                                                                                                                                   },
                                                                                                                                   cancellationToken);
                                                                                      // Trims the target's candidate list to the stops
                                                                                      // that produced a valid result for it.
                                                                                      neighboursStops[point.Id].RemoveAll(s => destinationMDResults.Select(o => o.OriginId).Contains(s.StopId)==false);
                                                                                  }

                                                                                  activePoints.Clear();
                                                                                  // The percentage is progressStart plus the
                                                                                  // incremented count, times the remaining slice, over
                                                                                  // the number of batches, cast to int. For example,
                                                                                  // with start 60, slice 40 and 8 batches, a count of
                                                                                  // 2 reports 60 + 2*40/8 = 70.
                                                                                  NotifierMethod(new ProgressNotifierParams(cnt++, currentStep, "Making Graph: " + type,
                                                                                                                            (int)(progressStart + (cnt) * progressSlice / total), total, totalSteps));
                                                                              }
                                                                              catch (OperationCanceledException)
                                                                              {
                                                                                  loopState.Stop();
                                                                              }
                                                                          }
                                                              );

                // A stopped loop leaves through the token before the graph is cached, and the
                // partial table is not returned.
                if (!result.IsCompleted)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }

                // Only the three stop-related types are cached here. OriginToDestination falls
                // through unchanged, and aliases take their base member's case.
                switch (type)
                {
                    case PointToPointType.OriginToStop:
                        _originToStop = saveGraph ? graph : null;
                        break;
                    case PointToPointType.StopToStop:
                        _stopToStop = saveGraph ? graph : null;
                        break;
                    case PointToPointType.DestinationToStop:
                        _destinationToStop = saveGraph ? graph : null;
                        break;
                }
            }
            else
            {
                // Straight-line path: each candidate stop's walk time to its target is stored
                // under the stop's StopId. There is no distance check beyond the neighbour search.
                var cnt = 1;
                foreach (var pointsStop in neighboursStops)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The count is taken from the neighbour dictionary on every call, and the
                    // percentage is progressStart plus cnt times the slice, halved, over that
                    // count. For example, start 50, slice 50, 10 targets and cnt 2 after the
                    // increment give 50 + 2*50/2/10 = 55. The first item's index is 1.
                    NotifierMethod(new ProgressNotifierParams(cnt++, 2, "Making Graph: " + type, (int)(progressStart + cnt * progressSlice / 2f / neighboursStops.Count()), neighboursStops.Count(), 7));
                    pointToPointWalkTime.Add(pointsStop.Key, new Dictionary<int, double>());

                    // Finds the target by id. The keys come from these targets, so First always
                    // finds one, and it takes the first match when ids repeat.
                    var point = destinations.First(o => o.Id == pointsStop.Key);
                    foreach (var stopPoint in neighboursStops[pointsStop.Key])
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        pointToPointWalkTime[pointsStop.Key].Add(stopPoint.StopId, stopPoint.WalkTime(point, cp.WalkVarianceWhenNotOnNetwork, cp.WalkSpeed));
                    }
                }
            }
            Memory.ReEvaluateWorkingSet();
            return pointToPointWalkTime;
        }

        /// <summary>
        /// For each point, in parallel, keeps the stops returned by ExtensionStop.NeighbourPoints
        /// within maxExternalConnectionDistance and up to maxNumberOfNeighbours, keyed by point id.
        /// AddOrUpdate replaces an existing entry, so when a point id repeats, the point processed
        /// last wins.
        /// </summary>
        public static Dictionary<int, List<Stop>> FindaPointNeighboursStopsMultiThread(PrivoraPoint[] points,
                                                                                       List<Stop> stops,
                                                                                       int maxExternalConnectionDistance,
                                                                                       PointToPointType type,
                                                                                       int maxNumberOfNeighbours,
                                                                                       float progressStart,
                                                                                       float progressSlice,
                                                                                       int currentStep,
                                                                                       int totalSteps,
                                                                                       int numberOfProccessor, CancellationToken cancellationToken = default(CancellationToken))
        {
            var result = new ConcurrentDictionary<int, List<Stop>>();
            var totalCount = points.Length;
            var toProcess = totalCount;

            var result1 = Parallel.ForEach(points, (point, loopState1) =>
                                                   {
                                                       if (cancellationToken.IsCancellationRequested)
                                                       {
                                                           loopState1.Stop();
                                                       }
                                                       var neighbours = new List<Stop>(ExtensionStop.NeighbourPoints(point, stops, maxExternalConnectionDistance, maxNumberOfNeighbours, false));
                                                       result.AddOrUpdate(point.Id, neighbours, (oldKey, oldValue) => neighbours);
                                                       // The decrement is atomic, and cnt is the finished
                                                       // count derived from it. For example, with 200
                                                       // points, progressStart 0 and progressSlice 10, a
                                                       // count of 100 reports 0 + 100*10/200 = 5.
                                                       Interlocked.Decrement(ref toProcess);
                                                       var cnt = totalCount - toProcess;
                                                       NotifierMethod(new ProgressNotifierParams(cnt,  currentStep, "Making Graph: " + type.ToString() + " - Finding Neighbor Stops ", (int)(progressStart + cnt * (progressSlice) / totalCount), totalCount, totalSteps));    
                                                   }
                                  );

            // A stopped loop ends the method through the token instead of returning partial
            // neighbour lists.
            if (!result1.IsCompleted)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Copies the concurrent results into a plain dictionary with the same keys and lists.
            return result.ToDictionary(d => d.Key, d => d.Value);
        }

        /// <summary>
        /// Copies the report's six fields into the shared _progressparams and invokes the current
        /// notifier with it. It does nothing when no notifier has been set.
        /// </summary>
        private static void NotifierMethod(ProgressNotifierParams progressNotifierParams)
        {
            if (_notifier == null)
                return;

            _progressparams.CurrentItemIndex = progressNotifierParams.CurrentItemIndex;
            _progressparams.CurrentStepIndex = progressNotifierParams.CurrentStepIndex;
            _progressparams.Message = progressNotifierParams.Message;
            _progressparams.PercentProgress = progressNotifierParams.PercentProgress;
            _progressparams.TotalNumberOfItemsInThis = progressNotifierParams.TotalNumberOfItemsInThis;
            _progressparams.TotalNumberOfSteps = progressNotifierParams.TotalNumberOfSteps;
            _notifier(_progressparams);
        }
    }
}
