/*
 * Tests reading, checking, downgrading and writing TransXChange files, using a sample with two
 * services from the test data folder. The tests call TransXChangeImporter and TransXChangeExporter
 * directly, while txc-check and txc-downgrade run as commands through Run. Variants of the sample
 * are made by text replacement on the XML and written to temporary paths, so each test shows
 * exactly which element it changes.
 */
using System;
using System.IO;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Core.Exporters;
using Privora.IO.Core.Helper.TXC;
using Privora.IO.Core.Importers;
using Xunit;
using static GARLELIO.Tests.Cli;

namespace GARLELIO.Tests
{
    public class TxcTests
    {
        /// <summary>
        /// Tests only read this sample and write any changed copies to new temporary files.
        /// </summary>
        private static readonly string Sample = Data("txc-two-services.xml");

        private static TransXChange Read(string path) => new TransXChangeImporter(path).Import();

        [Fact]
        public void CheckAndDowngradeCommandsRunOnATxcFile()
        {
            var (code, output) = Run("txc-check", Sample);
            Assert.Equal(0, code);
            Assert.Contains("Schema version: 2.4", output);
            Assert.Contains("Operating period: 2024-01-08 to 2024-06-30", output);
            // The sample has no broken references, so the check removes nothing.
            Assert.Contains("Removed: 0 routes, 0 journey patterns, 0 vehicle journeys", output);

            var target = TempPath(".xml");
            Assert.Equal(0, Run("txc-downgrade", Sample, target).Code);
            // The downgraded file is read back, so it is checked as data rather than as text.
            var txc = Read(target);
            Assert.Equal("2.1", txc.SchemaVersion);
            // The short name keeps its trailing space through the downgrade and re-read, so
            // nothing trims it.
            Assert.Equal("Brandon Community Buses ", txc.Operators.Operators[0].OperatorShortName);
            Assert.Null(txc.Services[0].Lines[0].OutboundDescription);
            // Takes the From status and then the To status of each link in order, so the four
            // values cover two links.
            Assert.Equal(new[] { "PTP", "OTH", "OTH", "PTP" }, txc.JourneyPatternSections[0].JourneyPatternTimingLinks
                .SelectMany(l => new[] { l.Froms[0].TimingStatus, l.Tos[0].TimingStatus }));
            // Scottish holidays 2.1 lacks: St Andrew's Day 2024 is a Saturday, so its holiday
            // moves to Monday; 1 January 2025 is a Wednesday, so 2 January is dropped.
            var days = txc.VehicleJourneys[0].OperatingProfiles[0].BankHolidayOperations[0].DaysOfOperations[0];
            Assert.Null(days.StAndrewsDayHoliday);
            Assert.Null(days.Jan2ndScotlandHoliday);
            Assert.Equal("StAndrewsDayHoliday 2024-12-02", string.Join(",", days.OtherPublicHolidays.Select(h => h.Description + " " + h.Date)));

            // A service calendar's day without service holds for every journey, VJ2 too, which no dated day names.
            var calendar = TempPath(".xml", File.ReadAllText(Sample).Replace("<StopPoints>", "<ServiceCalendars><ServiceCalendar><CalendarPeriod><StartDate>2024-01-08</StartDate>" +
                "<EndDate>2024-06-30</EndDate></CalendarPeriod><OperatingDays><OperatingDay><Date>2024-03-01</Date><ServiceDayAssignment /></OperatingDay><OperatingDay>" +
                "<Date>2024-03-02</Date><ServiceDayAssignment><VehicleJourneyRef>VJ1</VehicleJourneyRef></ServiceDayAssignment></OperatingDay></OperatingDays></ServiceCalendar></ServiceCalendars><StopPoints>"));
            // Writes over the same target as the first downgrade.
            Assert.Equal(0, Run("txc-downgrade", calendar, target).Code);
            // Assert.All checks each journey, so a non-operating day applied only to VJ1 would
            // fail for the other journey.
            Assert.All(Read(target).VehicleJourneys, j => Assert.Equal("2024-03-01", j.OperatingProfiles[0].SpecialDaysOperations[0].DaysOfNonOperations[0].DateRanges[0].StartDate));
        }

        [Fact]
        public void WrittenTxcReadsBackWithTheSameContent()
        {
            var first = TempPath(".xml");
            var second = TempPath(".xml");
            var txc = Read(Sample);
            // Exporting a file, reading it back and exporting it again must give identical text,
            // which shows the writer and the reader agree on the sample's content.
            new TransXChangeExporter().Export(txc, first);
            var again = Read(first);
            new TransXChangeExporter().Export(again, second);

            Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
            Assert.Equal(new[] { "BRB_1", "BRB_2" }, again.Services.Select(s => s.ServiceCode));
            Assert.Equal(3, again.StopPoints.AnnotatedStopPointRef.Count);
            Assert.Equal("JP2", again.Services[1].StandardServices[0].JourneyPatterns[0].Id);
            Assert.Equal("JPS1", again.Services[1].StandardServices[0].JourneyPatterns[0].JourneyPatternSectionRefs[0].Value);
            Assert.Equal(new[] { "RS1" }, again.Routes[0].RouteSectionRefs.Select(r => r.Value));
            var profile = again.VehicleJourneys[0].OperatingProfiles[0];
            Assert.NotNull(profile.RegularDayTypes[0].DaysOfWeek[0].MondayToFriday);
            Assert.Null(profile.RegularDayTypes[0].DaysOfWeek[0].Saturday);
            Assert.NotNull(profile.BankHolidayOperations[0].DaysOfNonOperations[0].ChristmasDay);
            // AllOperators is keyed by the operator Id.
            Assert.Equal("O1", again.Operators.AllOperators["O1"].Id);
        }

        [Fact]
        public void ImporterReportsSchemaProblemsAndRefusesOtherFiles()
        {
            var schema = Data("txc-root.xsd");
            // Passing a schema as the second argument makes txc-check validate the file and report
            // how many problems it found.
            var (code, output) = Run("txc-check", Sample, schema);
            Assert.Equal(0, code);
            Assert.Contains("Schema problems: 0", output);

            // Only the version attribute is made invalid, so exactly one problem is expected.
            var bad = TempPath(".xml", File.ReadAllText(Sample).Replace("SchemaVersion=\"2.4\"", "SchemaVersion=\"two\""));
            var importer = new TransXChangeImporter(bad);
            // Problems are collected in Exceptions rather than thrown, so the test reads them
            // afterwards.
            importer.SchemaChecker(schema);
            var problem = Assert.Single(importer.Exceptions);
            Assert.Contains("SchemaVersion", problem.Message);
            Assert.Contains("(Line 2)", problem.Message);

            var other = TempPath(".xml");
            // A well-formed XML file of another kind, which Import rejects with a plain Exception
            // about the header.
            File.WriteAllText(other, "<NaPTAN xmlns=\"http://www.naptan.org.uk/\"/>");
            Assert.Equal("File header is not right.", Assert.Throws<Exception>(() => new TransXChangeImporter(other).Import()).Message);
        }

        /// <summary>
        /// Each case renames one reference to an Id the file lacks; the last three numbers are the
        /// counts of removed routes, journey patterns and vehicle journeys. The third case spells
        /// out the surrounding text so that only the last reference before the closing Services tag
        /// is changed.
        /// </summary>
        [Theory]
        [InlineData("<RouteSectionRef>RS1<", "<RouteSectionRef>RS9<", "route sections RS9", 1, 2, 2)]
        [InlineData("<LineRef>L2<", "<LineRef>L9<", "lines L9", 0, 0, 1)]
        [InlineData("<JourneyPatternSectionRefs>JPS1</JourneyPatternSectionRefs></JourneyPattern>\n      </StandardService>\n    </Service>\n  </Services>",
            "<JourneyPatternSectionRefs>JPS9</JourneyPatternSectionRefs></JourneyPattern>\n      </StandardService>\n    </Service>\n  </Services>", "journey pattern sections JPS9", 0, 1, 1)]
        public void ReferenceCheckerRemovesWhatDependsOnAMissingReference(string present, string missing, string found, int routes, int patterns, int journeys)
        {
            var path = TempPath(".xml");
            // Line endings are normalised so that case strings containing \n match however the
            // sample file was saved.
            var text = File.ReadAllText(Sample).Replace("\r\n", "\n");
            // Makes sure the text to replace exists, since Replace would otherwise leave the file
            // unchanged without any error.
            Assert.Contains(present, text);
            File.WriteAllText(path, text.Replace(present, missing));
            var txc = Read(path);

            var missed = new TxcReferencesChecker().CheckAndRemovedMissedReferences(txc);

            // Builds one string for each non-empty list, such as 'route sections RS9', joined by
            // '; ', so the expected text also shows that the other lists are empty.
            var all = new[] { ("lines", missed.Lines), ("journey pattern sections", missed.JourneyPatternSection), ("route sections", missed.RouteSection) }
                .Where(m => m.Item2.Any()).Select(m => m.Item1 + " " + string.Join(" ", m.Item2));
            Assert.Equal(found, string.Join("; ", all));
            Assert.Equal((routes, patterns, journeys), (missed.NumberOfRemovedRoutes, missed.NumberOfRemovedJourneyPatterns, missed.NumberOfRemovedVehicleJourneys));
            // The sample has two vehicle journeys, so the count left is two minus those removed;
            // in the route section case 2 - 2 leaves 0.
            Assert.Equal(2 - journeys, txc.VehicleJourneys.Count);
        }
    }
}
