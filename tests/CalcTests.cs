using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;
using static GARLELIO.Tests.Cli;

namespace GARLELIO.Tests
{
    /// <summary>
    /// The road grid (calc-roads.tsv) runs in 100 m links at 35 km/h by car, 4.8 km/h on foot:
    /// point 1 at (-100,0) and point 2 at (100,200) are 400 m apart through (0,0), (100,0) and
    /// (100,100). L6, (100,0) to (100,100), is one-way northwards and the turn from L1 into L6 is
    /// banned, so a car goes round by (200,0) and (200,100): 600 m both ways.
    /// The network (calc-network.cif) has four stops and three trips: X1 from High Street 08:00 and
    /// 08:30 through Market Place (+10 min) to Station Road (+20 min), Y2 from Market Place 08:15 to
    /// Church Lane 08:30. Each point of calc-od.csv lies 100 m from a stop: a 1.5 min walk
    /// (100 m x 1.2 / 1.33 m/s).
    /// </summary>
    public class CalcTests
    {
        /// <summary>Result rows keyed "origin-destination", the other columns as numbers.</summary>
        private static Dictionary<string, double[]> ReadResults(string path) =>
            File.ReadLines(path).Skip(1).Select(l => l.Replace("\"", "").Split(','))
                .ToDictionary(r => r[0] + "-" + r[1], r => r.Skip(2).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray());

        [Fact]
        public void RoadAccessKeepsOneWaysAndTurnBansForCarsOnly()
        {
            var target = TempPath(".csv");
            var (code, output) = Run("road-access", Data("calc-roads.tsv"), Data("calc-points.csv"), Data("calc-points.csv"), "car", "fastest", target);
            Assert.Equal(0, code);
            Assert.Contains("(4 origin-destination pairs, 7 road links)", output);
            var car = ReadResults(target);
            // 600 m at 9.72 m/s: 61.7 s.
            Assert.Equal(new[] { 600, 1.03 }, car["1-2"]);
            Assert.Equal(new[] { 600, 1.03 }, car["2-1"]);
            Assert.Equal(new double[] { 0, 0 }, car["1-1"]);

            Run("road-access", Data("calc-roads.tsv"), Data("calc-points.csv"), Data("calc-points.csv"), "walk", "fastest", target);
            var walk = ReadResults(target);
            Assert.Equal(new double[] { 400, 5 }, walk["1-2"]);
            Assert.Equal(new double[] { 400, 5 }, walk["2-1"]);

            // Range: the cost is the distance, limited to 500 m.
            Run("road-access", Data("calc-roads.tsv"), Data("calc-points.csv"), Data("calc-points.csv"), "car", "range", target, "500");
            Assert.Equal(new double[] { 10000000, 10000000 }, ReadResults(target)["1-2"]);
            Run("road-access", Data("calc-roads.tsv"), Data("calc-points.csv"), Data("calc-points.csv"), "cycle", "range", target, "500");
            Assert.Equal(new[] { 400, 1.5 }, ReadResults(target)["1-2"]);
        }

        [Fact]
        public void PtAccessFindsTheInterchangeOnlyWhenInterchangesAreAllowed()
        {
            var target = TempPath(".csv");
            var (code, output) = Run("pt-access", Data("calc-network.cif"), Data("calc-od.csv"), Data("calc-od.csv"), "0755", "0900", "-1", target);
            Assert.Equal(0, code);
            Assert.Contains("(9 origin-destination pairs, 4 stops, 3 trips)", output);
            var any = ReadResults(target);
            // Walk 1.5, X1 08:00 to 08:20, walk 1.5.
            Assert.Equal(23.01, any["1-3"][0]);
            // Walk 1.5, X1 08:00 to 08:10, wait 5, Y2 08:15 to 08:30, walk 1.5.
            Assert.Equal(33.01, any["1-2"][0]);
            Assert.Equal(10000000, any["3-1"][0]);

            Run("pt-access", Data("calc-network.cif"), Data("calc-od.csv"), Data("calc-od.csv"), "0755", "0900", "0", target);
            var direct = ReadResults(target);
            Assert.Equal(23.01, direct["1-3"][0]);
            Assert.Equal(10000000, direct["1-2"][0]);
        }

        [Fact]
        public void RaptorDepartsAtAndArrivesByWithLegsAndInterchanges()
        {
            var (code, output) = Run("raptor", Data("calc-network.cif"), Data("calc-od.csv"), Data("calc-od.csv"), "depart", "0755", "-1");
            Assert.Equal(0, code);
            Assert.Contains("1 -> 2: depart 0758 arrive 0832, 33.01 min, 1 interchanges, wait 5 min, Walk 3 Bus 25", output);
            Assert.Contains("  5 Market Place Bus  arrive 0815 depart 0815 at 16.5 min", output);
            Assert.Contains("1 -> 3: depart 0758 arrive 0822, 23.01 min, 0 interchanges", output);
            Assert.Contains("3 -> 1: no journey", output);

            // Arriving by 09:00 takes the later X1 trip.
            output = Run("raptor", Data("calc-network.cif"), Data("calc-od.csv"), Data("calc-od.csv"), "arrive", "0900", "-1").Output;
            Assert.Contains("1 -> 3: depart 0828 arrive 0852, 23.01 min, 0 interchanges", output);
            Assert.Contains("1 -> 2: depart 0758 arrive 0832", output);

            output = Run("raptor", Data("calc-network.cif"), Data("calc-od.csv"), Data("calc-od.csv"), "depart", "0755", "0").Output;
            Assert.Contains("1 -> 2: no journey", output);

            // The same network as GTFS, read over a week, gives the same journeys.
            var gtfs = TempPath(".zip");
            Run("lite-to-gtfs", Data("calc-network.cif"), "2024-01-08", "2024-01-14", gtfs);
            output = Run("raptor", gtfs, Data("calc-od.csv"), Data("calc-od.csv"), "depart", "0755", "-1", "--from", "2024-01-08", "--to", "2024-01-14").Output;
            Assert.Contains("1 -> 2: depart 0758 arrive 0832, 33.01 min, 1 interchanges", output);
            Assert.Contains("1 -> 3: depart 0758 arrive 0822", output);
        }

        [Fact]
        public void PtAccessOverGtfsGivesTheTimeRaptorGives()
        {
            var gtfs = TempPath(".zip");
            Run("lite-to-gtfs", Data("calc-network.cif"), "2024-01-08", "2024-01-14", gtfs);
            var target = TempPath(".csv");
            var (code, _) = Run("pt-access", gtfs, Data("calc-od.csv"), Data("calc-od.csv"), "0755", "0900", "-1", target, "--from", "2024-01-08", "--to", "2024-01-08");
            Assert.Equal(0, code);
            // Walk 1.5, X1 08:00 to 08:10, wait 5, Y2 08:15 to 08:30, walk 1.5.
            Assert.Equal(33.01, ReadResults(target)["1-2"][0]);
        }

        [Fact]
        public void HansenSumsGravityOverCostToTheDeterrence()
        {
            var (code, output) = Run("hansen", Data("calc-costs.csv"), Data("calc-gravity.csv"), "2");
            Assert.Equal(0, code);
            // 100 / 10^2 + 400 / 20^2 and 400 / 5^2.
            Assert.Contains("1: 2 (2 1, 3 1)", output);
            Assert.Contains("2: 16 (3 16)", output);
        }

        [Fact]
        public void ClustersGroupPointsReachingTheSameStops()
        {
            var (code, output) = Run("clusters", Data("calc-cluster-points.csv"), Data("calc-network.cif"), "300");
            Assert.Equal(0, code);
            Assert.Contains("Points 1 2: stops 490000001A", output);
            Assert.Contains("Points 3: stops 490000002B", output);
            Assert.Contains("Points 4: stops " + Environment.NewLine, output);
        }

        [Fact]
        public void MtspGivesEachCarOneGroupOfDropOffsFromTheDepot()
        {
            var target = TempPath(".csv");
            var (code, output) = Run("mtsp", Data("calc-dropoffs.csv"), Data("calc-cars.csv"), target, "200");
            Assert.Equal(0, code);
            // Two drop-offs 1 km east and two 1 km west of the depot, two cars carrying two each.
            var tours = output.Split(Environment.NewLine).Where(l => l.StartsWith("Car ")).Select(l => l.Split(':')[1].Split(',')[0].Trim().Split(' ').Select(int.Parse).ToList()).ToList();
            Assert.Equal(2, tours.Count);
            Assert.All(tours, t => Assert.True(t.First() == 0 && t.Last() == 0 && t.Count == 4));
            Assert.Equal(new[] { "1 2", "3 4" }, tours.Select(t => string.Join(" ", t.Skip(1).Take(2).OrderBy(i => i))).OrderBy(t => t));
            Assert.Contains("Not delivered: " + Environment.NewLine, output);
            var rows = File.ReadAllLines(target);
            Assert.Equal("TourId,Row,DropOffId,X,Y,Weight", rows[0]);
            Assert.Equal(9, rows.Length);
        }

        [Fact]
        public void DrtDropOffTimesOnlyTheOriginsInThePickupArea()
        {
            var (code, output) = Run("drt-dropoff", Data("calc-roads.tsv"), Data("calc-points.csv"), Data("calc-drt-routes.tsv"));
            Assert.Equal(0, code);
            // Point 1 to (200,0): 300 m at half of 35 km/h is 61.7 s, and 2 min of waiting.
            Assert.Equal("1: stop 7 3.03 min" + Environment.NewLine, output);

            // Where decimals are written with a comma, a point between the grid's nodes is still placed.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                output = Run("drt-dropoff", Data("calc-roads.tsv"), TempPath(".csv", "Id,X,Y\n1,-100.5,0\n2,100,200\n"), Data("calc-drt-routes.tsv")).Output;
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal("1: stop 7 3.04 min" + Environment.NewLine, output);
        }

        [Fact]
        public void WalkTimesGoOnTheRoadsWhenGiven()
        {
            var (code, output) = Run("walk-times", Data("calc-points.csv"), Data("calc-points.csv"), "1000", Data("calc-roads.tsv"));
            Assert.Equal(0, code);
            // 400 m at 1.33 m/s, one-way links walked both ways.
            Assert.Contains("1 -> 2: 5 min", output);
            Assert.Contains("2 -> 1: 5 min", output);
            // 283 m crow-fly, x 1.2.
            Assert.Contains("1 -> 2: 4.25 min", Run("walk-times", Data("calc-points.csv"), Data("calc-points.csv"), "1000").Output);
            // 283 m crow-fly is within 300 m, the 400 m walk is not.
            Assert.Contains("1 -> 2: beyond reach", Run("walk-times", Data("calc-points.csv"), Data("calc-points.csv"), "300", Data("calc-roads.tsv")).Output);
        }
    }
}
