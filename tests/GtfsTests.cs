/*
 * Tests reading GTFS feeds into the lite network, with v1 and v2 fares, frequencies and times past
 * midnight. Other tests write networks back to GTFS, write fare tables as extended GTFS, read zip
 * metadata and refuse a feed that lacks a required file. CopyFeed gives a test a fresh copy of the
 * feed folder to edit or thin out, leaving the shared folder untouched. The local Run asserts a
 * zero exit code and returns only the output, so each test works with report text alone.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using GTFS;
using Privora.IO.Contract.Model.TicketMachine;
using Privora.IO.Core.Helper.PTNetworkToGTFS;
using Privora.IO.Core.Helper.TicketMachine;
using Privora.IO.Core.Services;
using Xunit;
using static GARLELIO.Tests.Cli;

namespace GARLELIO.Tests
{
    public class GtfsTests
    {
        /// <summary>
        /// A folder path, unlike the single-file samples of the other test classes.
        /// </summary>
        private static readonly string Feed = Data("gtfs-feed");
        /// <summary>
        /// Removing these two files from a copy leaves only the v2 fare files, which the v2 tests
        /// rely on.
        /// </summary>
        private static readonly string[] FaresV1 = { "fare_attributes.txt", "fare_rules.txt" };

        /// <summary>The feed folder copied without the given files.</summary>
        private static string CopyFeed(params string[] without)
        {
            // Without text, TempPath creates nothing, so the folder is created here.
            var folder = TempPath();
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(Feed).Where(f => !without.Contains(Path.GetFileName(f))))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            return folder;
        }

        /// <summary>
        /// This hides Cli.Run, so the call inside must name Cli to avoid calling itself.
        /// </summary>
        private static string Run(params string[] args)
        {
            var (code, output) = Cli.Run(args);
            Assert.Equal(0, code);
            return output;
        }

        [Fact]
        public void GtfsToLiteGivesTheTripsDaysAndV1Fares()
        {
            // The window runs from Monday 1 to Sunday 7 January 2024.
            var output = Run("gtfs-to-lite", Feed, "2024-01-01", "2024-01-07");

            Assert.Contains("Stops: 4, services: 2, route headers: 3, trips: 5, trip times: 14, tickets: 4, logs: 0", output);
            // 1 January is taken out of the weekday service, 7 January added to the Saturday one.
            Assert.Contains("Route R1 Outbound \"Town, Centre\": S1 S2 S3\n  Trip T1 days 0111100: S1@2340 S2@2350 S3@2405\n" +
                "  Ticket F1 (GBP): S1-S2 1.5\n  Ticket F2 (GBP): S1-S3 2.5 S2-S3 2.5\n", output.Replace("\r\n", "\n"));
            // The frequency repeats the trip every half hour, next-stop times moved with it.
            Assert.Contains("Route R1 Inbound \"Station\": S3 S2 S1\n  Trip T2 days 0111100: S3@0800 S2@0810 S1@0820\n" +
                "  Trip T2 days 0111100: S3@0830 S2@0840 S1@0850\n  Trip T2 days 0111100: S3@0900 S2@0910 S1@0920\n" +
                "  Ticket F1 (GBP): S2-S1 1.5\n", output.Replace("\r\n", "\n"));
            Assert.Contains("Route R2 Outbound \"Hospital\": S1 S4\n  Trip T3 days 0000011: S1@1000 S4@1015\n  Ticket F2 (GBP): S1-S4 2.5\n", output.Replace("\r\n", "\n"));
        }

        [Fact]
        public void FaresV2AreReadByAreaNetworkDistanceAndProduct()
        {
            // With the v1 files removed, fares come from the v2 files.
            var output = Run("gtfs-to-lite", CopyFeed(FaresV1), "2024-01-01", "2024-01-07").Replace("\r\n", "\n");

            Assert.Contains("\"Town, Centre\": S1 S2 S3\n  Trip T1 days 0111100: S1@2340 S2@2350 S3@2405\n" +
                "  Ticket Single (GBP): S1-S3 2 S2-S3 2\n  Ticket Short (GBP): S1-S2 1 S2-S3 1\n  Pass Day Ticket (GBP): 4.5\n", output);
            Assert.Contains("  Ticket Short (GBP): S3-S2 1 S2-S1 1\n  Pass Day Ticket (GBP): 4.5\n", output);
            Assert.Contains("Trip T3 days 0000011: S1@1000 S4@1015\n  Ticket Short (GBP): S1-S4 1\n", output);
        }

        [Fact]
        public void RepeatedFareRulesAndFrequenciesBeforeTheTripOrPastMidnightAreRead()
        {
            var feed = CopyFeed();
            // F1 on every route as well as on R1; F3 on R1 into Z2 or out of Z1; T3 also every half
            // hour before its own 10:00, T1 again at 23:50.
            File.AppendAllText(Path.Combine(feed, "fare_attributes.txt"), "F3,3.00,GBP,0,0,AG1\n");
            // The empty fields leave out the route or zone of a rule.
            File.AppendAllText(Path.Combine(feed, "fare_rules.txt"), "F1,,Z1,Z1,\nF3,R1,,Z2,\nF3,R1,Z1,,\n");
            // The frequency rows are in seconds: 1800 gives half-hourly T3 runs from 09:00, and
            // 600 adds a T1 run at 23:50.
            File.AppendAllText(Path.Combine(feed, "frequencies.txt"), "T3,09:00:00,10:00:00,1800\nT1,23:40:00,23:59:00,600\n");

            var output = Run("gtfs-to-lite", feed, "2024-01-01", "2024-01-07").Replace("\r\n", "\n");

            Assert.Contains("tickets: 6,", output);
            Assert.Contains("  Ticket F1 (GBP): S2-S1 1.5\n  Ticket F3 (GBP): S2-S1 3\n", output);
            // The 23:50 run's later stops go past midnight, as 2400 and 2415.
            Assert.Contains("  Trip T1 days 0111100: S1@2350 S2@2400 S3@2415\n", output);
            Assert.Contains("  Trip T3 days 0000011: S1@0900 S4@0915\n  Trip T3 days 0000011: S1@0930 S4@0945\n", output);
        }

        [Fact]
        public void ARouteOfAnUnmappedTypeIsSuspendedInEachOfItsPatterns()
        {
            var feed = CopyFeed();
            // T4 runs R1 outbound against its stop order, so the route splits into two patterns.
            File.AppendAllText(Path.Combine(feed, "trips.txt"), "R1,WK,T4,\"Town, Centre\",0\n");
            File.AppendAllText(Path.Combine(feed, "stop_times.txt"), "T4,12:00:00,12:00:00,S3,1\nT4,12:10:00,12:10:00,S1,2\n");
            var gtfs = new GTFSReader().Read(feed);
            // Only R2's route type is mapped, so R1's type has no vehicle type.
            var types = gtfs.Routes.Where(r => r.Id == "R2").ToDictionary(r => r.Type, r => Privora.IO.Contract.CIF.Lite.VehicleType.Bus);

            var network = new Privora.IO.Core.Helper.GTFSToPTNetwork.Converter(gtfs, types).Convert(new DateTime(2024, 1, 1), new DateTime(2024, 1, 7));

            var routes = network.RouteHeaders.Where(r => r.Code == "R1").ToList();
            // T4's reversed stop order adds a third R1 pattern, and every pattern is suspended.
            Assert.Equal(3, routes.Count);
            Assert.All(routes, r => Assert.True(r.Suspend));
        }

        [Theory]
        [InlineData("v1")]
        [InlineData("v2")]
        public void LiteNetworkWrittenToGtfsReadsBackTheSame(string fares)
        {
            // v1 uses the feed as it is; v2 uses a copy without the v1 fare files.
            var feed = fares == "v1" ? Feed : CopyFeed(FaresV1);
            var zip = TempPath(".zip");
            Assert.Contains("3 routes, 5 trips, 14 stop times", Run("lite-to-gtfs", feed, "2024-01-01", "2024-01-07", zip, fares));

            // Route and trip ids are new in the written feed (R1 twice becomes R1 and R1_1).
            string Content(string output) => Regex.Replace(output, @"(Route|Trip) \S+", "$1");
            var before = Run("gtfs-to-lite", feed, "2024-01-01", "2024-01-07");
            var after = Run("gtfs-to-lite", zip, "2024-01-01", "2024-01-07");
            Assert.Equal(Content(before), Content(after));
            Assert.Contains("Route R1_1 Inbound \"Station\"", after);
        }

        [Theory]
        [InlineData("cif-two-journeys.cif", "Stops: 3, services: 1, route headers: 2, trips: 2, trip times: 6",
            "Route 000101 Outbound \"\": 490000001A 490000002B 490000003C\n  Trip 1 days 1111100: 490000001A@0800 490000002B@0811 490000003C@0825\n",
            "Route 000102 Inbound \"\": 490000003C 490000002B 490000001A\n  Trip 2 days 0000011: 490000003C@0900 490000002B@0914 490000001A@0930\n",
            "20240630")]
        [InlineData("txc-two-services.xml", "Stops: 3, services: 2, route headers: 2, trips: 2, trip times: 6",
            "Route 1 Outbound \"\": 0100BRA001 0100BRA002 0100BRA003\n  Trip 1 days 1111100: 0100BRA001@0730 0100BRA002@0734 0100BRA003@0740\n",
            "Route 2 Outbound \"\": 0100BRA001 0100BRA002 0100BRA003\n  Trip 2 days 0000010: 0100BRA001@0800 0100BRA002@0804 0100BRA003@0810\n",
            "20240114")]
        public void CifOrTxcNetworkWrittenToGtfs(string network, string counts, string firstRoute, string secondRoute, string calendarEnd)
        {
            var zip = TempPath(".zip");
            // A CIF or TransXChange network is written to GTFS and then read back with
            // gtfs-to-lite.
            Run("lite-to-gtfs", Data(network), "2024-01-08", "2024-01-14", zip);

            var output = Run("gtfs-to-lite", zip, "2024-01-08", "2024-01-14").Replace("\r\n", "\n");
            Assert.Contains(counts, output);
            Assert.Contains(firstRoute, output);
            Assert.Contains(secondRoute, output);
            // The CIF file's own end date; TransXChange read to the last day asked.
            using var archive = ZipFile.OpenRead(zip);
            using var calendar = new StreamReader(archive.GetEntry("calendar.txt").Open());
            // Skip(1) passes over the header row, and TrimEnd removes any trailing carriage return
            // before the end date is compared.
            Assert.All(calendar.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).Skip(1), l => Assert.EndsWith("," + calendarEnd, l.TrimEnd()));
        }

        /// <summary>
        /// The ticket-machine readers that feed this job read Excel through OLE DB (Windows only),
        /// so the fare model is built here as they return it.
        /// </summary>
        [Fact]
        public void FareTablesWrittenAsExtendedGtfs()
        {
            var service = new Service("X1");
            // The stops carry stage numbers 1 to 3; the single inbound stop shares stage 3.
            service.OutboundStops.AddRange(new[] { ("490A", 1), ("490B", 2), ("490C", 3) }.Select(s => new Stop { Name = s.Item1, NaptanCode = s.Item1, StageId = s.Item2 }));
            service.InboundStops.Add(new Stop { Name = "490D", NaptanCode = "490D", StageId = 3 });
            // Prices are keyed by product, then by origin stage, then by destination stage, in
            // pence: 150 is written as 1.50.
            service.Fares["X1_Adult"] = new() { [1] = new() { [2] = 150, [3] = 250 }, [2] = new() { [3] = 150 } };
            service.Fares["X1_Child"] = new() { [1] = new() { [2] = 80, [3] = 120 } };
            var feed = new FaresToGtfsConverter("fares", new List<Service> { service }, new Dictionary<string, string> { ["X1"] = "OP1" }).Convert();
            var zip = TempPath(".zip");
            new ExtendedGTFSWriter().Write(feed, zip, new ZipService());

            using var archive = ZipFile.OpenRead(zip);
            string Text(string name) { using var reader = new StreamReader(archive.GetEntry(name).Open()); return reader.ReadToEnd().Replace("\r\n", "\n"); }
            Assert.Equal(new[] { "fare_attributes.txt", "fare_products.txt", "fare_rules.txt", "fare_stages.txt" }, archive.Entries.Select(e => e.Name).OrderBy(n => n));
            Assert.Equal("FARE_PRODUCT_ID,FARE_DESCRIPTION\n250,\"Adult\"\n251,\"Child\"\n", Text("fare_products.txt"));
            // Stages are numbered in the order of the stops, inbound first.
            Assert.Equal("fare_stage_id,stop_point\n9201,\"490D\"\n9201,\"490C\"\n9202,\"490A\"\n9203,\"490B\"\n", Text("fare_stages.txt"));
            Assert.Equal("fare_id,price,currency_type,payment_method,transfers,agency_id,transfer_duration,FARE_PRODUCT_ID\n" +
                "4639,1.50,GBP,0,0,,,250\n4640,2.50,GBP,0,0,,,250\n4641,0.80,GBP,0,0,,,251\n4642,1.20,GBP,0,0,,,251\n", Text("fare_attributes.txt"));
            // The adult fare from stage 2 to stage 3 reuses fare id 4639, which the adult fare
            // from stage 1 to stage 2 already has at the same 150 price.
            Assert.Equal("fare_id,route_id,origin_id,destination_id,contains_id,REVERSIBLE,OPERATOR_ID\n" +
                "4639,\"X1\",9202,9203,,1,\"OP1\"\n4640,\"X1\",9202,9201,,1,\"OP1\"\n4639,\"X1\",9203,9201,,1,\"OP1\"\n" +
                "4641,\"X1\",9202,9203,,1,\"OP1\"\n4642,\"X1\",9202,9201,,1,\"OP1\"\n", Text("fare_rules.txt"));
        }

        [Fact]
        public void MetadataOfAGtfsZip()
        {
            var zip = TempPath(".zip");
            // The feed is zipped so the command reads a zip rather than a folder.
            ZipFile.CreateFromDirectory(Feed, zip);

            var output = Run("gtfs-metadata", zip);

            Assert.Contains("Service dates: 2024-01-01 to 2024-01-31", output);
            // One route type is printed by name and the other as its number.
            Assert.Contains("Route types: Bus, 700", output);
        }

        [Fact]
        public void FeedWithoutARequiredFileIsRefused()
        {
            var feed = CopyFeed("stop_times.txt");
            // The missing file surfaces as an exception thrown out of Commands.Run, not as an exit
            // code, and FileName names the file that is absent.
            var problem = Assert.Throws<GTFSRequiredFileMissingException>(() => new Commands(new StringWriter()).Run(new[] { "gtfs-to-lite", feed, "2024-01-01", "2024-01-07" }));
            Assert.Equal("stop_times.txt", problem.FileName);
        }
    }
}
