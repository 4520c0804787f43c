/*
 * Tests conversions between CIF, TransXChange, TransXChange PTI and the lite network. Most go
 * through command runs; a few call the converters directly. Journeys imports a CIF file, and
 * Describe flattens everything a journey must keep into one string. That lets whole journey lists
 * be compared with a single equality, order included. Inputs that are edited are written to temp
 * files, so the shared sample files stay unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Privora.IO.Contract;
using Privora.IO.Contract.Model.TXC_PTI;
using Privora.IO.Core.Importers;
using Xunit;
using static GARLELIO.Tests.Cli;

namespace GARLELIO.Tests
{
    public class ConvertTests
    {
        private static readonly string CifSample = Data("cif-two-journeys.cif");
        private static readonly string TxcSample = Data("txc-two-services.xml");

        /// <summary>
        /// Imports with the importer's default arguments and no pre-process commands.
        /// </summary>
        private static List<QsVehicleJourney> Journeys(string cif) => new CIFImporter(cif, new List<Command>()).Import().Journeys;

        /// <summary>What a journey must keep through TransXChange: stops, times, days, dates, exceptions, direction.</summary>
        private static string Describe(QsVehicleJourney j) =>
            $"{j.Header.Operator} {j.Header.RouteNumberId} {j.Header.RouteDirection} {j.Header.StartDateOfOperation:yyyyMMdd}-{j.Header.EndDateOfOperation:yyyyMMdd} " +
            string.Concat(new[] { j.Header.IsOperatesOnMonday, j.Header.IsOperatesOnTuesday, j.Header.IsOperatesOnWednesday, j.Header.IsOperatesOnThursday,
                j.Header.IsOperatesOnFriday, j.Header.IsOperatesOnSaturday, j.Header.IsOperatesOnSunday }.Select(d => d ? '1' : '0')) +
            $" {j.DepartureTime:HHmm} " + string.Join(" ", j.Stops.Select(s => $"{s.Location}+{s.RunTime}")) +
            " " + string.Join(" ", j.ExceptionLines.Select(e => $"{e.StartOfExceptionalPeriod:yyyyMMdd}-{e.EndOfExceptionalPeriod:yyyyMMdd}:{e.OperationCode}"));

        /// <summary>
        /// The test converts CIF to TransXChange, checks the XML that results, then converts it
        /// back and compares the journeys.
        /// </summary>
        [Fact]
        public void CifGoesToTxcAndBackWithTheSameJourneys()
        {
            var txcFile = TempPath(".xml");
            var (code, output) = Run("cif-to-txc", CifSample, txcFile);
            Assert.Equal(0, code);
            Assert.Contains("1 services, 2 journey pattern sections, 2 vehicle journeys, 3 stops", output);

            var txc = new TransXChangeImporter(txcFile).Import();
            // Stop points come out in the sample's stop order.
            Assert.Equal(new[] { "490000001A", "490000002B", "490000003C" }, txc.StopPoints.AnnotatedStopPointRef.Select(s => s.StopPointRef));
            Assert.Equal(new[] { "outbound", "inbound" }, txc.Services[0].StandardServices[0].JourneyPatterns.Select(p => p.Direction));
            // TransXChange departure times are strings in HH:mm:ss form.
            Assert.Equal(new[] { "08:00:00", "09:00:00" }, txc.VehicleJourneys.Select(v => v.DepartureTime));
            // Passengers board at the origin (QO) and alight at the destination (QT); a QI keeps its own activity (B, S).
            Assert.Equal(new[] { "pickUp pickUpAndSetDown pickUpAndSetDown setDown", "pickUp setDown setDown setDown" },
                txc.JourneyPatternSections.Select(s => string.Join(" ", s.JourneyPatternTimingLinks.SelectMany(l => new[] { l.Froms[0].Activity, l.Tos[0].Activity }))));

            var cifFile = TempPath(".cif");
            (code, output) = Run("txc-to-cif", txcFile, cifFile);
            Assert.Equal(0, code);
            Assert.Contains("2 journeys", output);
            // The comparison is journey by journey, so the round trip must also keep the order of
            // the journeys.
            Assert.Equal(Journeys(CifSample).Select(Describe), Journeys(cifFile).Select(Describe));
        }

        [Fact]
        public void TxcFilesGoToCifByVehicleType()
        {
            // The output folder does not exist beforehand; the command has to create it.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // --types maps the TransXChange mode "bus" to the CIF vehicle type "Bus".
            var (code, output) = Run("txc-to-cif", "--by-vehicle-type", folder, "--types", "bus=Bus", TxcSample);
            Assert.Equal(0, code);
            Assert.Contains("Bus_1.cif (Bus)", output);
            var journeys = Journeys(Path.Combine(folder, "Bus_1.cif"));
            Assert.Equal(new[] { "Bus", "Bus" }, journeys.Select(j => j.Header.VehicleType));
            // RunTime counts the minutes from the previous stop: 07:30, 07:34 and 07:40 give +0,
            // +4 and +6.
            Assert.Equal(new[] { "1 0730 0100BRA001+0 0100BRA002+4 0100BRA003+6", "2 0800 0100BRA001+0 0100BRA002+4 0100BRA003+6" },
                journeys.Select(j => $"{j.Header.RouteNumberId} {j.DepartureTime:HHmm} " + string.Join(" ", j.Stops.Select(s => $"{s.Location}+{s.RunTime}"))));

            // Deleting the bank-holiday-only journeys keeps the others.
            var kept = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(kept);
            // The helper is called directly because the command line shown never sets
            // deleteBankHolidayOnly. Both journeys still run on other days, so both are kept.
            Privora.IO.Core.Helper.TXCtoCIFHelper.TXCtoCifByVehicleType(new[] { TxcSample }, kept, new Dictionary<string, string> { ["bus"] = "Bus" }, new List<string>(), deleteBankHolidayOnly: true);
            Assert.Equal(2, Journeys(Path.Combine(kept, "Bus_1.cif")).Count);
        }

        [Fact]
        public void TxcGoesToTheLiteNetworkForTheWeekAsked()
        {
            // Two services of one operator: each trip takes the days and mode of its own service.
            var (code, output) = Run("txc-to-lite", TxcSample, "2024-01-08", "2024-01-14");
            Assert.Equal(0, code);
            Assert.Contains("Stops: 3, services: 2, routes: 2, trips: 2, times: 6", output);
            // Each trip takes its own service's days: 1111100 for VJ1 and 0000010 for VJ2.
            Assert.Contains("Trip VJ1 Bus days 1111100 2024-01-08 to 2024-01-14: 0100BRA001@0730/0730 0100BRA002@0734/0734 0100BRA003@0740/0740", output);
            Assert.Contains("Trip VJ2 Bus days 0000010 2024-01-08 to 2024-01-14: 0100BRA001@0800/0800 0100BRA002@0804/0804 0100BRA003@0810/0810", output);

            // VJ2 on Sundays, the last day asked, and its service a coach service mapped to Coach.
            var text = File.ReadAllText(TxcSample).Replace("<Saturday />", "<Sunday />");
            // LastIndexOf finds the last mode element, and 16 is the length of "<Mode>bus</Mode>",
            // which Remove takes out before the coach mode is inserted.
            var mode = text.LastIndexOf("<Mode>bus</Mode>");
            var coach = TempPath(".xml", text.Remove(mode, 16).Insert(mode, "<Mode>coach</Mode>"));
            output = Run("txc-to-lite", coach, "2024-01-08", "2024-01-14", "--types", "coach=Coach").Output;
            Assert.Contains("Trip VJ2 Coach days 0000001 2024-01-08 to 2024-01-14:", output);

            // VJ2 also on Easter Monday, the first day asked.
            var easter = TempPath(".xml", File.ReadAllText(TxcSample).Replace("<Saturday /></DaysOfWeek></RegularDayType>",
                "<Saturday /></DaysOfWeek></RegularDayType><BankHolidayOperation><DaysOfOperation><EasterMonday /></DaysOfOperation></BankHolidayOperation>"));
            // The window starts on Easter Monday, so VJ2 gains the Monday flag as well as its
            // Saturday: 1000010.
            output = Run("txc-to-lite", easter, "2024-04-01", "2024-04-07").Output;
            Assert.Contains("Trip VJ2 Bus days 1000010 2024-04-01 to 2024-04-07:", output);

            // Each of an operator's accessibility bookings gets an id of its own.
            var bookings = TempPath(".xml", File.ReadAllText(TxcSample).Replace("</OperatorShortName>",
                "</OperatorShortName><AccessibilityBooking><BookingMethod>phone</BookingMethod></AccessibilityBooking><AccessibilityBooking><BookingMethod>web</BookingMethod></AccessibilityBooking>"));
            // The converter is built directly so the booking ids can be read from the network.
            // Replace inserts two bookings after every OperatorShortName. The ids 1 to 4 then run
            // on across services rather than restarting for each one.
            var network = new Privora.IO.Core.Helper.TXCToPT.Converter(new Privora.IO.Core.Helper.TXC.TxcReferencesChecker(), bookings, new DateTime(2024, 1, 8), new DateTime(2024, 1, 15), "").ConvertSync();
            Assert.Equal(new[] { 1, 2, 3, 4 }, network.Services.SelectMany(s => s.OperatorAccessibilityBookings).Select(b => b.Id));

            // Before the operating period every service is left out.
            (code, output) = Run("txc-to-lite", TxcSample, "2023-01-02", "2023-01-08");
            Assert.Contains("Stops: 0, services: 0, routes: 0, trips: 0", output);
            Assert.Contains("ServiceException: Service BRB_1 does not run within the selected dates", output);
        }

        [Fact]
        public void ConvertersRefuseInputWithoutJourneys()
        {
            // Only non-Q lines and the QL and QB stop records are kept, so the file has stops but
            // no journeys.
            var stopsOnly = TempPath(".cif", string.Join("\n", File.ReadLines(CifSample).Where(l => !l.StartsWith("Q") || l.StartsWith("QL") || l.StartsWith("QB"))));
            var (code, output) = Run("cif-to-txc", stopsOnly, TempPath(".xml"));
            Assert.Equal(1, code);
            Assert.Contains("has no journeys to convert", output);
            var network = new CIFImporter(stopsOnly, new List<Command>()).Import();
            // Called directly, the converter throws instead of returning exit code 1.
            Assert.Throws<PTNetworkWithNoJournyException>(() => new Privora.IO.Core.Helper.CIFToTXC.Converter(network, new Dictionary<string, NaPTANStop>()).Convert());

            // Singleline lets .* cross line breaks, and the greedy match replaces every section at
            // once.
            var noSections = TempPath(".xml", Regex.Replace(File.ReadAllText(TxcSample), "<JourneyPatternSections>.*</JourneyPatternSections>", "<JourneyPatternSections />", RegexOptions.Singleline));
            (code, output) = Run("txc-to-cif", noSections, TempPath(".cif"));
            Assert.Equal(1, code);
            Assert.Contains("has no journeys to convert", output);
        }
    
        [Fact]
        public void CifGoesToTxcPtiWithItsPtiElements()
        {
            var file = TempPath(".xml");
            // --licences maps operator BRB to a licence number. The service code is that number, a
            // colon and the route number, as asserted below.
            var (code, output) = Run("cif-to-txc-pti", CifSample, file, "--licences", "BRB=PB0001234");
            Assert.Equal(0, code);
            Assert.Contains("1 services, 2 routes, 2 route sections, 2 vehicle journeys", output);

            TransXChangePTI pti;
            // The file is read back with XmlSerializer into the PTI model, so the test checks the
            // XML as written and not the converter's objects.
            using (var reader = new StreamReader(file))
                pti = (TransXChangePTI)new XmlSerializer(typeof(TransXChangePTI)).Deserialize(reader);
            Assert.Equal("2.4", pti.SchemaVersion);
            Assert.Equal("PB0001234:1", pti.Operators.Operators[0].LicenceNumber);
            var service = pti.Services[0];
            Assert.Equal(("PB0001234:1", "1", "bus"), (service.ServiceCode, service.PrivateCode, service.Mode));
            Assert.Equal(("2024-01-08", "2024-06-30"), (service.OperatingPeriods[0].StartDate, service.OperatingPeriods[0].EndDate));
            Assert.Equal(new[] { "R1 RS1", "R2 RS2" }, pti.Routes.Select(r => $"{r.Id} {string.Join(" ", r.RouteSectionRefs.Select(s => s.Value))}"));
            // Each route link joins two stops of the section, its distance from their eastings and northings.
            Assert.Equal(new[] { "490000001A>490000002B 1118", "490000002B>490000003C 1118", "490000003C>490000002B 1118", "490000002B>490000001A 1118" },
                pti.RouteSections.SelectMany(s => s.RouteLinks).Select(l => $"{l.Froms[0].StopPointRef}>{l.Tos[0].StopPointRef} {l.Distance}"));
            Assert.Equal(new[] { "R1", "R2" }, service.StandardServices[0].JourneyPatterns.Select(p => p.RouteRef));
            // Journeys keep their order and point at JP1 and JP2 in turn.
            Assert.Equal(new[] { "000101 JP1 08:00:00", "000102 JP2 09:00:00" }, pti.VehicleJourneys.Select(v => $"{v.VehicleJourneyCode} {v.JourneyPatternRef} {v.DepartureTime}"));
        }
    }
}
