using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PointMap.Geometry;
using Privora.IO.Contract;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Contract.GMLRoad;
using Privora.IO.Contract.Model.GMLRoad;
using Privora.IO.Core.Importers;
using Spitfire.Contract;
using Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2;
using Spitfire.Contract.Model.MTSP;
using Spitfire.Engine;
using Spitfire.Engine.DuplicateDetector;
using Spitfire.Engine.Hansen;
using Spitfire.Engine.Helper;
using Stubs.Spatial;

namespace GARLELIO
{
    /// <summary>
    /// Calculation jobs (C1 to C7): road and public-transport accessibility, RAPTOR journeys,
    /// Hansen, clusters, the travelling salesmen and walk times. Points come from a CSV file with
    /// the header Id,X,Y; road links from the road-network file (RoadNetworkFile); a public
    /// transport network from an ATCO-CIF, TransXChange or GTFS file read into the Lite network.
    /// </summary>
    public partial class Commands
    {
        /// <summary>
        /// Arguments: roads, origins, destinations, mode (walk/cycle/car), type
        /// (fastest/shortest/range), output CSV and an optional catchment.
        /// </summary>
        private int RoadAccess(string[] args)
        {
            if (args.Length != 6 && args.Length != 7) return Usage("road-access");
            var cp = new RoadCalculationParams
            {
                AccessibilityType = Parse(args[3], ("walk", AccessibilityType.Walk), ("cycle", AccessibilityType.Cycle), ("car", AccessibilityType.Car)),
                CalculationType = Parse(args[4], ("fastest", CalculationType.FastestPath), ("shortest", CalculationType.ShortestPath), ("range", CalculationType.Range)),
                Features = ReadRoadNetwork(args[0]),
                Origins = ReadPoints(args[1]),
                Destinations = ReadPoints(args[2]),
                SaveAsCSVOnly = true,
                SaveAsCSVPath = args[5],
            };
            // The seventh argument is a distance catchment for range calculations and a time
            // catchment otherwise.
            if (args.Length == 7 && cp.CalculationType == CalculationType.Range)
                cp.DistanceCatchment = int.Parse(args[6], CultureInfo.InvariantCulture);
            else if (args.Length == 7)
                cp.TimeCatchment = int.Parse(args[6], CultureInfo.InvariantCulture);
            // Earlier output is removed so the line count below is of this run's file only.
            File.Delete(args[5]);
            using (var calculator = new Calculator(cp))
                calculator.Calculate(CancellationToken.None);
            // One is subtracted for the header line.
            _out.WriteLine($"Written {args[5]} ({File.ReadLines(args[5]).Count() - 1} origin-destination pairs, {cp.Features.Count} road links)");
            return 0;
        }

        private int PtAccess(string[] args)
        {
            // Dates are taken out first so the argument count below excludes them.
            args = TakeDates(args, out var from, out var to);
            // Arguments: network, origins, destinations, departure and arrival as HHmm, maximum
            // interchanges, output CSV and optional roads. A road file switches to PTRoad.
            if (args.Length != 7 && args.Length != 8) return Usage("pt-access");
            var cp = PtParams(ReadLiteNetwork(args[0], from, to), args[1], args[2], args.Length == 8 ? args[7] : null);
            cp.DepartureTimeInSecond = Seconds(args[3]);
            cp.ArrivalTimeInSecond = Seconds(args[4]);
            cp.MaxNumberOfInterchanges = int.Parse(args[5], CultureInfo.InvariantCulture);
            cp.SaveAsCSVOnly = true;
            cp.SaveAsCSVPath = args[6];
            File.Delete(args[6]);
            using (var calculator = new Calculator(cp))
                calculator.Calculate(CancellationToken.None);
            _out.WriteLine($"Written {args[6]} ({File.ReadLines(args[6]).Count() - 1} origin-destination pairs, {cp.Network.Stops.Count} stops, {cp.Network.TripHeaders.Count} trips)");
            return 0;
        }

        private int Raptor(string[] args)
        {
            args = TakeDates(args, out var from, out var to);
            if (args.Length != 6 && args.Length != 7) return Usage("raptor");
            var cp = PtParams(ReadLiteNetwork(args[0], from, to), args[1], args[2], args.Length == 7 ? args[6] : null);
            cp.MaxNumberOfInterchanges = int.Parse(args[5], CultureInfo.InvariantCulture);
            cp.CalculateEnhancedOutput = true;
            var adaptor = new RaptorAdaptor();
            // The time is passed as the raw HHmm number, so 0830 is 830, not seconds as in
            // pt-access.
            var output = Parse(args[3], ("depart", true), ("arrive", false))
                ? adaptor.DepartAt(cp, Int(args[4]))
                : adaptor.ArriveBy(cp, Int(args[4]));
            // Results are printed in origin, then destination order, so output is stable between
            // runs.
            foreach (var pair in output.Results.Values.OrderBy(r => r.OriginId).ThenBy(r => r.DestinationId))
            {
                if (pair.BreakDown == JourneyBreakDown.NoJourney)
                {
                    _out.WriteLine($"{pair.OriginId} -> {pair.DestinationId}: no journey");
                    continue;
                }
                // Departure and arrival times print as four-digit HHmm.
                _out.WriteLine($"{pair.OriginId} -> {pair.DestinationId}: depart {pair.BestDepartureTime:0000} arrive {pair.BestArrivalTime:0000}, " +
                               $"{pair.TotalJourneyTime:0.##} min, {pair.NumberOfInterchanges} interchanges, wait {pair.TotalWaitTime:0.##} min, " +
                               string.Join(" ", pair.TimeOnEachMode.Where(m => m.Value > 0).Select(m => $"{m.Key} {m.Value:0.##}")));
                foreach (var leg in pair.PtRoute)
                    _out.WriteLine($"  {leg.Row} {leg.StopName} {leg.JourneyType} {leg.ServiceNumber} arrive {leg.StopArrivalTime:0000} depart {leg.StopDepartureTime:0000} at {leg.Cumulativetime:0.##} min");
            }
            _out.WriteLine("Service usages: " + string.Join(" ", output.NumberOfServiceUsages.OrderBy(u => u.Key).Select(u => $"{u.Key}:{u.Value}")));
            return 0;
        }

        private int Hansen(string[] args)
        {
            if (args.Length != 3) return Usage("hansen");
            // Each row of the gravity file is an id and its weight. A repeated id throws.
            var gravity = Rows(args[1]).ToDictionary(g => Int(g[0]), g => Double(g[1]));
            // Quotes are stripped. The first two columns are origin and destination ids and the
            // last column is the cost. A repeated pair throws.
            var costs = File.ReadLines(args[0]).Skip(1).Where(l => l.Trim().Length > 0).Select(l => l.Replace("\"", "").Split(','))
                .ToDictionary(c => (Int(c[0]), Int(c[1])), c => (float)Double(c[c.Length - 1]));
            var hansen = new HansenCalc().CalculateHansen(gravity, costs, (float)Double(args[2]));
            foreach (var origin in hansen.GroupBy(h => h.Key.originSuburbId).OrderBy(g => g.Key))
                _out.WriteLine($"{origin.Key}: {origin.Sum(h => h.Value).ToString("0.####", CultureInfo.InvariantCulture)} (" +
                               string.Join(", ", origin.OrderBy(h => h.Key.destSuburbId).Select(h => $"{h.Key.destSuburbId} {h.Value.ToString("0.####", CultureInfo.InvariantCulture)}")) + ")");
            return 0;
        }

        private int Clusters(string[] args)
        {
            args = TakeDates(args, out var from, out var to);
            if (args.Length != 3 && args.Length != 4) return Usage("clusters");
            var points = ReadPoints(args[0]);
            var stops = ReadLiteNetwork(args[1], from, to).Stops;
            var cutoff = Int(args[2]);
            // With a road file, reachability follows the roads. Without one, it uses straight-line
            // distance. Both use the same cutoff.
            var reachables = args.Length == 4
                ? ReachabilityAnalysis.OnRoadAnalysis(ReadRoadNetwork(args[3]), points, stops, 1.33f, 1.2f, cutoff)
                : ReachabilityAnalysis.CrowFlyAnalysis(points, stops, cutoff);
            var codes = stops.ToDictionary(s => s.StopId, s => s.Code);
            // Clusters are ordered by their smallest point id. Their stops are listed from the
            // reachables of the cluster's first point.
            foreach (var cluster in ClusterFinder.FindClusters(reachables).OrderBy(c => c.Min()))
                _out.WriteLine($"Points {string.Join(" ", cluster.OrderBy(p => p))}: stops " +
                               string.Join(" ", reachables[cluster.First()].Select(s => codes[s]).OrderBy(c => c)));
            return 0;
        }

        private int Mtsp(string[] args)
        {
            if (args.Length != 3 && args.Length != 4) return Usage("mtsp");
            // Drop-off ids are row numbers from 0, and row 0 is the depot.
            var dropOffs = Rows(args[0]).Select((d, i) => new DropOff(i, Double(d[0]), Double(d[1]), Double(d[2]))).ToDictionary(d => d.Id);
            var parameters = new Parameters
            {
                DropOffs = dropOffs,
                Depot = dropOffs[0],
                Cars = Rows(args[1]).Select(c => new Car { Id = Int(c[0]), LoadCapacity = Int(c[1]), ListedRange = Int(c[2]) }).ToList(),
                OriginDestinationCost = dropOffs.Values.ToDictionary(a => a.Id, a => dropOffs.Values.ToDictionary(b => b.Id, b => a.Distance(b))),
                NumberOfPopulation = 100,
                NumberOfGenerations = args.Length == 4 ? Int(args[3]) : 500,
                MutationChance = 0.1f,
            };
            parameters.InputNodes(dropOffs.Keys.ToList(), 0, hasDepot: true);
            var solver = new ConstrainedMultipleTravelingSalesmanSolver(parameters);
            var tour = solver.Solve(false);
            // Earlier output is removed before the tour is saved.
            File.Delete(args[2]);
            solver.SaveTour(args[2], tour);
            foreach (var car in tour)
                _out.WriteLine($"Car {car.Key}: {string.Join(" ", car.Value.Select(d => d.Id))}, load {car.Value.Sum(d => d.Weight)}");
            _out.WriteLine($"Not delivered: {string.Join(" ", solver.OverflowPackages)}");
            return 0;
        }

        private int DrtDropOff(string[] args)
        {
            if (args.Length != 3) return Usage("drt-dropoff");
            var features = ReadRoadNetwork(args[0]);
            var origins = ReadPoints(args[1]);
            // Routes are tab-separated. An empty stop column gives a route with no stop id.
            var routes = Rows(args[2], '\t').Select(r => new DRTRoute
            {
                RouteId = Int(r[0]), StopId = r[1].Length == 0 ? (int?)null : Int(r[1]),
                PickupAreaLocationString = r[2], DropOffPointLocationString = r[3],
                WaitTime = Double(r[4]), NumberOfPickUps = Int(r[5]), ProportionateSpeed = Double(r[6]), MaximumSpeed = Double(r[7]),
                TreatAllPickupAreaStatus = Parse(r[8], ("none", DRTRouteTreatAllStatus.Disabled), ("best", DRTRouteTreatAllStatus.BestDropOffTime),
                    ("highest", DRTRouteTreatAllStatus.HighestDropOffTime), ("average", DRTRouteTreatAllStatus.AverageDropOffTime)),
            }).ToArray();
            // Seconds by car from each origin in a pickup area to the route's drop-off point, plus the wait for the pickups.
            var times = PointToPointWalktimeHelper.DRTCalculation(features, routes, origins, 0, 100, 1, 1, null);
            foreach (var origin in times.OrderBy(t => t.Key))
                _out.WriteLine($"{origin.Key}: " + string.Join(", ", origin.Value.OrderBy(t => t.Key).Select(t => $"stop {t.Key} " +
                    (t.Value >= float.MaxValue ? "not reached" : (t.Value / 60).ToString("0.##", CultureInfo.InvariantCulture) + " min"))));
            return 0;
        }

        private int WalkTimes(string[] args)
        {
            if (args.Length != 3 && args.Length != 4) return Usage("walk-times");
            var cp = new PTCalculationParams
            {
                AccessibilityType = args.Length == 4 ? AccessibilityType.PTRoad : AccessibilityType.PublicTransport,
                Origins = ReadPoints(args[0]),
                Destinations = ReadPoints(args[1]),
            };
            // One distance limits the origin-destination crow-fly distance and both connection
            // distances.
            cp.MaxODCrowFliesDistance = cp.MaxExternalConnectionDistance = cp.MaxConnectionDistanceToFirstStopInPTRoadWhenWeAreInRoad = Int(args[2]);
            var features = args.Length == 4 ? ReadRoadNetwork(args[3]) : null;
            var pairs = MultipleDistanceDijkstraHelper.LimiteNumberOfDestinationPerEachOrigin(cp.Origins, cp.Destinations,
                cp.MaxODCrowFliesDistance, cp.MaxNumberOfDestinationPerOrigin, cp.ODMatching);
            var walkTimes = PointToPointWalktimeHelper.OriginToDestinationWalkTime(cp, false, features, pairs, 0, 100, 1, 1, null);
            foreach (var time in walkTimes.SelectMany(d => d.Value.Select(o => (Origin: o.Key, Destination: d.Key, Minutes: o.Value))).OrderBy(t => t.Origin).ThenBy(t => t.Destination))
                _out.WriteLine($"{time.Origin} -> {time.Destination}: " + (time.Minutes >= cp.IgnoreValue ? "beyond reach" : time.Minutes.ToString("0.##", CultureInfo.InvariantCulture) + " min"));
            return 0;
        }

        /// <summary>
        /// Without a road file the calculation is public transport only. With one it becomes PTRoad
        /// and the road features are loaded.
        /// </summary>
        private static PTCalculationParams PtParams(Privora.IO.Contract.CIF.Lite.PTNetwork network, string origins, string destinations, string roads)
        {
            var cp = new PTCalculationParams
            {
                AccessibilityType = roads == null ? AccessibilityType.PublicTransport : AccessibilityType.PTRoad,
                Network = network,
                Origins = ReadPoints(origins),
                Destinations = ReadPoints(destinations),
            };
            if (roads != null)
                cp.Features = ReadRoadNetwork(roads);
            return cp;
        }

        /// <summary>Reads the road-network file into features keyed by road link id, with the default speeds of their road type code.</summary>
        private static Dictionary<string, PrivoraFeature> ReadRoadNetwork(string path)
        {
            NtsSpatialServices.Register();
            var lines = File.ReadAllLines(path);
            // An empty file or a wrong first line is rejected before any row is parsed.
            if (lines.Length == 0 || lines[0] != RoadNetworkFile.Header)
                throw new InvalidDataException($"{path} is not a road-network file (its first line must be the header {RoadNetworkFile.Header.Replace('\t', ' ')}).");
            var features = new Dictionary<string, PrivoraFeature>();
            foreach (var f in lines.Skip(1).Where(l => l.Length > 0).Select(l => l.Split('\t')))
            {
                // Columns: link id, USRN, name, code, type, nature, direction, two grade
                // separations, length, restrictions, location.
                var feature = new PrivoraFeature
                {
                    RoadLinkId = f[0], USRN = f[1], Name = f[2], Code = Int(f[3]), Type = (RoadTypes)Int(f[4]),
                    Nature = (RoadNature)Int(f[5]), Direction = (RoadDirection)Int(f[6]),
                    AGradeSeparation = Int(f[7]), BGradeSeparation = Int(f[8]),
                    Location = f[11],
                };
                // Invariant culture keeps the decimal point a dot regardless of machine settings.
                feature.Length = double.Parse(f[9], CultureInfo.InvariantCulture);
                // Restrictions are separated by ';'. Each one holds instruction, head, second link
                // (empty means none), second head and '|'-separated vehicle qualifiers.
                feature.Restrictions = f[10].Split(';', StringSplitOptions.RemoveEmptyEntries).Select(r => r.Split(',')).Select(r => new LinkRestriction
                {
                    Instruction = (Instruction)Int(r[0]), EffectedHead = (Orientation)Int(r[1]),
                    SecondLinkId = r[2].Length == 0 ? null : r[2], SecondLinkEffectedHead = (Orientation)Int(r[3]),
                    VehicleQualifierTypes = r[4].Split('|', StringSplitOptions.RemoveEmptyEntries).Select(v => (VehicleQualifierTypes)Int(v)).ToList(),
                }).ToList();
                // A repeated road link id throws, since Add refuses duplicate keys.
                features.Add(feature.RoadLinkId, feature);
            }
            // Links of a code without default speeds (ITN's virtual links) keep speed 0, which leaves them out of the graph.
            var known = RoadTypeHelper.DefaultSpeeds();
            RoadTypeHelper.SetDefaultSpeeds(features.Where(f => known.ContainsKey(f.Value.Code)).ToDictionary(f => f.Key, f => f.Value));
            return features;
        }

        /// <summary>Reads a CSV file of points with the header Id,X,Y.</summary>
        private static List<PrivoraPoint> ReadPoints(string path) =>
            Rows(path).Select(p => new PrivoraPoint(Double(p[1]), Double(p[2])) { Id = Int(p[0]) }).ToList();

        /// <summary>The rows of a delimited file after its header line, blank lines left out.</summary>
        private static IEnumerable<string[]> Rows(string path, char separator = ',') =>
            File.ReadLines(path).Skip(1).Where(l => l.Trim().Length > 0).Select(l => l.Split(separator));

        /// <summary>
        /// Names match ignoring case. With no match, the default tuple has a null name, so the
        /// error lists every accepted name.
        /// </summary>
        private static T Parse<T>(string value, params (string Name, T Value)[] choices) =>
            choices.FirstOrDefault(c => c.Name.Equals(value, StringComparison.OrdinalIgnoreCase)) is var c && c.Name != null
                ? c.Value
                : throw new ArgumentException($"'{value}' is not one of {string.Join(", ", choices.Select(x => x.Name))}.");

        /// <summary>Seconds after midnight of a clock time written HHmm, 0830 for 08:30.</summary>
        private static int Seconds(string hhmm) => Int(hhmm) / 100 * 3600 + Int(hhmm) % 100 * 60;

        /// <summary>
        /// Whitespace is trimmed and invariant culture used. Text that is not a whole number throws
        /// FormatException.
        /// </summary>
        private static int Int(string text) => int.Parse(text.Trim(), CultureInfo.InvariantCulture);

        private static double Double(string text) => double.Parse(text.Trim(), CultureInfo.InvariantCulture);
    }
}
