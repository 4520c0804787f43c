/*
 * Tests the CIF commands and the CIFImporter against one sample file from the Data folder. Faulty
 * variants are built by text replacement of that sample and written to temp files. Each test then
 * either runs a command and asserts on its report and the written file, or imports the file
 * directly and checks the parsed model. Output is normalised from CRLF to LF before any multi-line
 * match, so the expectations hold on every platform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Core.Importers;
using Xunit;
using static GARLELIO.Tests.Cli;

namespace GARLELIO.Tests
{
    public class CifTests
    {
        /// <summary>
        /// Holds a path, not the file's content, so every test reads the sample afresh and no test
        /// can change what another one sees.
        /// </summary>
        private static readonly string Sample = Data("cif-two-journeys.cif");

        /// <summary>The sample with each of the '|'-separated texts replaced by its counterpart.</summary>
        private static string Planted(string present, string replacement)
        {
            var text = File.ReadAllText(Sample);
            // Zip pairs the pieces by position and stops at the shorter list, so an extra piece on
            // either side is ignored. The replacements run in order, so a later piece is searched
            // for in text the earlier ones have already changed. For example, "A|B" with "X|Y"
            // first turns every A into X and then every B into Y.
            foreach (var (from, to) in present.Split('|').Zip(replacement.Split('|')))
            {
                // Without this check, a planted text that no longer occurs in the sample would
                // leave the file unchanged. Replace then swaps every occurrence of it, not only
                // the first.
                Assert.Contains(from, text);
                text = text.Replace(from, to);
            }
            // Given text, TempPath writes it to a new, uniquely named file and returns that file's
            // path.
            return TempPath(".cif", text);
        }

        [Fact]
        public void CheckCommandCleansAndWritesTheCifWithGeneratedRecords()
        {
            var target = TempPath(".cif");
            var (code, output) = Run("cif-check", Sample, target);

            Assert.Equal(0, code);
            Assert.Contains("Journeys: 2, stops: 3, pre-process steps: 0", output);
            Assert.Contains("Backward times: 0", output);
            Assert.Contains("Missed NaPTAN codes: 0", output);
            // The two master routes are the outbound stop order and its reverse.
            Assert.Contains("Master routes: 2\n  1: 490000001A 490000002B 490000003C\n  2: 490000003C 490000002B 490000001A", output.Replace("\r\n", "\n"));
            var input = File.ReadAllLines(Sample);
            var written = File.ReadAllLines(target);
            // The written file keeps the first 12 input lines and then has two generated QD lines.
            // After those come the remaining six input lines, shifted down by two, and finally a
            // generated QV line. Each QD line is padded with 42 spaces to its fixed width.
            Assert.Equal(input.Take(12), written.Take(12));
            Assert.Equal(new[]
            {
                "QDNBRB 1   OHigh Street - Station Road" + new string(' ', 42),
                "QDNBRB 1   IStation Road - High Street" + new string(' ', 42),
            }, written.Skip(12).Take(2));
            // Take(6) is compared with the whole rest of the input, so the sample must have
            // exactly 18 lines.
            Assert.Equal(input.Skip(12), written.Skip(14).Take(6));
            Assert.Equal("QVNBus     Bus" + new string(' ', 21), written.Last());
        }

        [Fact]
        public void RecordsReadAndWrittenBackAreUnchanged()
        {
            // Import runs without cleaning here, so the records stay exactly as they were read.
            var network = new CIFImporter(Sample, new List<Command>()).Import(withCleaning: false);

            // Every record kind is switched on, so the equality below holds only if every sample
            // line comes back, unchanged and in its original order.
            var all = network.ToStringList(hasATCOLine: true, hasQPs: true, hasQLs: true, hasQVs: true, hasQDs: true, hasQXs: true,
                hasQGs: true, hasQJs: true, hasQWs: true, hasQCs: true, hasZSs: true, hasZTs: true);
            Assert.Equal(File.ReadAllLines(Sample), all);

            // The code letters of the standard read into the enums and write back the same letter.
            var (first, second) = (network.Journeys[0], network.Journeys[1]);
            Assert.Equal((CIFBankHolidayType.X, CIFDirection.O), (first.Header.BankHoliday, first.Header.RouteDirection));
            Assert.Equal((CIFBankHolidayType.A, CIFDirection.I), (second.Header.BankHoliday, second.Header.RouteDirection));
            // Single throws unless each journey has exactly one exception line; the first
            // journey's line reads as not operating and the second's as operating.
            Assert.Equal(new[] { CIFQEOperationCode.NotOperate, CIFQEOperationCode.Operate },
                network.Journeys.Select(j => j.ExceptionLines.Single().OperationCode));
            // The cast throws if the second journey's middle stop is parsed as any other stop
            // kind.
            var stop = (QILine)second.Stops[1];
            Assert.Equal((CIFActivity.S, CIFTimingPointIndicator.T1, CIFFareStageIndicator.F0), (stop.ActivityFlag, stop.TimingPointIndicator, stop.FareStageIndicator));
            foreach (var journey in network.Journeys)
            {
                var header = journey.Header.Line;
                // Assigning each property to itself runs the setters, which rewrite the raw line.
                // An unchanged Line proves each enum writes back the same letter it was read from.
                journey.Header.BankHoliday = journey.Header.BankHoliday;
                journey.Header.RouteDirection = journey.Header.RouteDirection;
                Assert.Equal(header, journey.Header.Line);
                foreach (var qi in journey.Stops.OfType<QILine>())
                {
                    var line = qi.Line;
                    qi.ActivityFlag = qi.ActivityFlag;
                    qi.TimingPointIndicator = qi.TimingPointIndicator;
                    qi.FareStageIndicator = qi.FareStageIndicator;
                    Assert.Equal(line, qi.Line);
                }
            }
        }

        /// <summary>
        /// Each row gives a text in the sample, its replacement and the report fragment expected.
        /// In the first row, the 08:05 arrival is compared with the 08:11 departure of the QI line
        /// shown in the last row, which gives -6 min. The short-line row drops the tail of a QS
        /// line, so it is 47 of 65 characters long. The last row repeats the middle stop; the
        /// trailing newline checks that the first master route still ends after its third stop.
        /// </summary>
        [Theory]
        [InlineData("QT490000003C  0825", "QT490000003C  0805", "Backward times: 1\n  BRB 1 O journey 000101 stop 3: 490000002B 08:10 to 490000003C 08:05 (-6 min)")]
        [InlineData("QBN490000003C  532000", "QBN490000003C  632000", "High speed: 2\n  BRB 1 O: 490000002B to 490000003C 101001 m at 433 km/h\n  BRB 1 I: 490000003C to 490000002B 101001 m at 433 km/h")]
        [InlineData("QBN490000003C  532000|QI490000002B  09140914S", "QBN490000003C  632000|QI490000002B  09000900S", "Zero time, long distance: 1\n  BRB 1 I: 490000003C to 490000002B 101001 m")]
        [InlineData("QI490000002B  08100811B", "QI490000009Z  08100811B", "Missed NaPTAN codes: 1\n  490000009Z")]
        [InlineData("2Bus             I", "", "Import problems: 1\n  short QS line (47 of 65): QSNBRB 00010220240108202406300000011 A1        ")]
        [InlineData("QT490000003C  0825   T1F0\n", "", "Import problems: 1\n  QS without QT before: QSNBRB 000102")]
        [InlineData("QI490000002B  08100811B   T1F0", "QI490000002B  08100811B   T1F0\nQI490000002B  08120812B   T1F0\nQI490000002B  08140814B   T1F0", "Master routes: 2\n  1: 490000001A 490000002B 490000003C\n")]
        public void CheckReportsEachPlantedFault(string present, string replacement, string report)
        {
            var (code, output) = Run("cif-check", Planted(present, replacement), TempPath(".cif"));

            // The check exits with 0 even when it reports faults.
            Assert.Equal(0, code);
            Assert.Contains(report, output.Replace("\r\n", "\n"));
        }

        [Fact]
        public void CleaningSetsTheWeekDaysOfAShortPeriod()
        {
            // The end date becomes 9 January, so the period covers only Monday 8 and Tuesday 9
            // January 2024. The journey's weekday flags no longer fall inside it, and cleaning
            // then sets them to 1100000.
            var path = Planted("QSNBRB 00010220240108202406300000011", "QSNBRB 00010220240108202401090000011");
            var raw = new CIFImporter(path, new List<Command>()).Import(withCleaning: false);
            var found = Assert.Single(raw.FindInconsistencyBetweenWeekdaysAndDaysofWorking());
            Assert.Equal(("1", new DateTime(2024, 1, 9)), (found.Id, found.End));

            var target = TempPath(".cif");
            Assert.Contains("Week days outside the operating period: 0", Run("cif-check", path, target).Output);
            Assert.Equal("1100000", File.ReadAllLines(target).Single(l => l.StartsWith("QSNBRB 000102")).Substring(29, 7));

            // Cut to a week from a Wednesday: the Monday it holds has no service.
            var week = new CIFImporter(Planted("QE20240401202404050", "QE20240115202401150"), new List<Command>()).Import();
            week.CleanUp(new DateTime(2024, 1, 10), new DateTime(2024, 1, 16));
            Assert.False(week.Journeys[0].Header.IsOperatesOnMonday);

            // An exception on the first day of a journey's period stays.
            Run("cif-check", Planted("QE20240401202404050", "QE20240108202401080"), target);
            Assert.Contains("QE20240108202401080", File.ReadAllLines(target));
        }

        [Fact]
        public void CheckAppliesPreProcessStepsAndTheDateRange()
        {
            var target = TempPath(".cif");
            // The assertions below show the effect of the steps file: two QE lines for 12–13
            // February, "Coach" as the QS vehicle type, and 20 June as every QS end date.
            var (_, output) = Run("cif-check", Sample, target, "--steps", Data("cif-steps.xml"));

            Assert.Contains("Journeys: 2, stops: 3, pre-process steps: 4", output);
            var written = File.ReadAllLines(target);
            Assert.Equal(2, written.Count(l => l == "QE20240212202402130"));
            Assert.All(written.Where(l => l.StartsWith("QS")), l => Assert.Equal("Coach   ", l.Substring(48, 8)));
            Assert.All(written.Where(l => l.StartsWith("QS")), l => Assert.Equal("20240620", l.Substring(21, 8)));

            // A window after the sample's 30 June end keeps no journey. A window starting on that
            // last day keeps both journeys.
            Assert.Contains("Journeys: 0", Run("cif-check", Sample, TempPath(".cif"), "--from", "2024-07-01", "--to", "2024-12-31").Output);
            Assert.Contains("Journeys: 2", Run("cif-check", Sample, TempPath(".cif"), "--from", "2024-06-30", "--to", "2024-12-31").Output);
            // --from without --to gives exit code 2.
            Assert.Equal(2, Run("cif-check", Sample, TempPath(".cif"), "--from", "2024-06-30").Code);
        }

        [Fact]
        public void ImporterRefusesAnImpossibleDateAndTheCheckFindsAChangedOne()
        {
            // The month becomes 13; the importer throws a plain Exception whose message starts
            // with the raw line.
            var path = Planted("QSNBRB 00010120240108", "QSNBRB 00010120241308");

            var error = Assert.Throws<Exception>(() => new CIFImporter(path, new List<Command>()).Import());
            Assert.StartsWith("QSNBRB 00010120241308", error.Message);

            // Reading rewrites the dates, so only a header changed afterwards has a date problem.
            var network = new CIFImporter(Sample, new List<Command>()).Import(withCleaning: false);
            // The raw header line is edited after import, so only this one header fails the date
            // check.
            network.Journeys[1].Header.Line = network.Journeys[1].Header.Line.Replace("20240630", "2024063x");
            var problem = Assert.Single(network.FindDateProblems());
            Assert.Equal(("BRB", "1", network.Journeys[1].Header.Line), (problem.Operator, problem.Id, problem.RawLine));
        }

        [Fact]
        public void LiteCommandListsStopsRoutesTripsAndTimes()
        {
            // cif-lite counts 6 times, one for each of the 3 stops in each of the 2 trips.
            var (code, output) = Run("cif-lite", Sample);

            Assert.Equal(0, code);
            Assert.Contains("Stops: 3, services: 1, routes: 2, trips: 2, times: 6", output);
            Assert.Contains("Route 000101 (O): 490000001A 490000002B 490000003C", output);
            Assert.Contains("  Trip 000102 Bus: 0900/0900 0914/0914 0930/0930", output);
            Assert.Contains("Log: 0", output);
        }

        /// <summary>
        /// The lite importer logs each fault as its exception type and message instead of failing.
        /// The last row inserts a QO after a QT with no QS header before it, and the counts stay at
        /// 2 routes, 2 trips and 6 times.
        /// </summary>
        [Theory]
        [InlineData("QI490000002B  08100811B", "QI490000002B  08120811B", "QSGroupStructureException: Departure time is less than Arrival time")]
        [InlineData("QO490000003C  0900", "QO490000003C  09x0", "QSGroupStructureException: QO Length is not right")]
        [InlineData("QBN490000003C  532000  181000", "QBN490000003C  532000  18x000", "QLGroupStructureException: The structure of line is not right")]
        [InlineData("QSNBRB 00010220240108202406300000011 A1        2Bus             I", "QSNBRB 00010220240108202406300000011 A1        2Bus             9", "RouteDirectionException: Could not find direction name:9")]
        [InlineData("QT490000001A  0930   T1F0\n", "", "QSGroupStructureException: Unclosed QS Group, QS Header: QSNBRB 000102")]
        [InlineData("QT490000003C  0825   T1F0\n", "QT490000003C  0825   T1F0\nQO490000003C  0830   T1F0\n", "routes: 2, trips: 2, times: 6")]
        public void LiteImporterLogsPlantedFaults(string present, string replacement, string log)
        {
            var (_, output) = Run("cif-lite", Planted(present, replacement));

            Assert.Contains(log, output);
        }

        [Fact]
        public void PelvotecCommandWritesCifForKeptSchedules()
        {
            var target = TempPath(".cif");
            // Only one journey of the Pelvotec sample is written, and the CIF file holds exactly
            // these five lines.
            var (code, output) = Run("pelvotec-to-cif", Data("pelvotec-sample.txt"), target);

            Assert.Equal(0, code);
            Assert.Contains("(1 journeys)", output);
            Assert.Equal(new[]
            {
                "QSNGW  C1234520240108202406301111100  GW    1A23TRAIN           U",
                "QO9100PADTON  08001  T0F0",
                "QI9100READING 08250827B4  T0F0",
                "QI9100CHOLSEY 08450845S2  T0F0",
                "QT9100OXFD    08553  T0F0",
            }, File.ReadAllLines(target));
        }
    }
}
