using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Privora.IO.Contract;
using Privora.IO.Contract.Model.TXC_PTI;
using Privora.IO.Core.Exporters;
using Privora.IO.Core.Helper;
using Privora.IO.Core.Helper.CIFToTXCPTI;
using Privora.IO.Core.Helper.TXC;
using Privora.IO.Core.Importers;

namespace GARLELIO
{
    /// <summary>
    /// Conversions (T3, T4, T6, T7): ATCO-CIF to TransXChange and to its PTI profile,
    /// TransXChange to CIF (one file, or several grouped by vehicle type), TransXChange to the
    /// Lite network.
    /// </summary>
    public partial class Commands
    {
        private int CifToTxc(string[] args)
        {
            if (args.Length != 2) return Usage("cif-to-txc");
            var network = ReadCifForTxc(args[0]);
            var converter = new Privora.IO.Core.Helper.CIFToTXC.Converter(network, CifStops(network));
            if (!converter.CanConvert()) return NothingToConvert(args[0]);
            var txc = converter.Convert();
            new TransXChangeExporter().Export(txc, args[1]);
            // Any of these lists may be null, and then it counts as 0.
            _out.WriteLine($"Written {args[1]} (TransXChange {txc.SchemaVersion}): {txc.Services?.Count ?? 0} services, " +
                $"{txc.JourneyPatternSections?.Count ?? 0} journey pattern sections, {txc.VehicleJourneys?.Count ?? 0} vehicle journeys, " +
                $"{txc.StopPoints?.AnnotatedStopPointRef?.Count ?? 0} stops");
            return 0;
        }

        private int CifToTxcPti(string[] args)
        {
            var options = Options(args, 2, "--licences", "--if145", "--if156");
            if (options == null) return Usage("cif-to-txc-pti");
            var network = ReadCifForTxc(args[0]);
            var converter = new TXCPTIConverter(new TXCPTIConverterOptions
            {
                PtNetwork = network,
                Stops = CifStops(network),
                NocLicenceMapUsedInCifFile = options.TryGetValue("--licences", out var licences) ? Pairs(licences) : null,
                Accessibility145sFileName = options.GetValueOrDefault("--if145"),
                Accessibility156sFileName = options.GetValueOrDefault("--if156")
            });
            if (!converter.CanConvert()) return NothingToConvert(args[0]);
            var txc = converter.Convert();
            // Empty lists are left out of the XML, as TransXChangeExporter does for TransXChange.
            new TransXChangeExporter().SetNullIfEmptyRecursively(txc);
            // The using block flushes and closes the file even when serialisation throws. An
            // existing file is overwritten.
            using (var writer = new StreamWriter(args[1]))
                new XmlSerializer(typeof(TransXChangePTI)).Serialize(writer, txc);
            _out.WriteLine($"Written {args[1]} (TransXChange PTI {txc.SchemaVersion}): {txc.Services?.Count ?? 0} services, " +
                $"{txc.Routes?.Count ?? 0} routes, {txc.RouteSections?.Count ?? 0} route sections, {txc.VehicleJourneys?.Count ?? 0} vehicle journeys");
            return 0;
        }

        private int TxcToCif(string[] args)
        {
            // The grouped form is: --by-vehicle-type, the folder, then an optional "--types
            // code=type,..." pair, then the files. For example, ["--by-vehicle-type", "out",
            // "--types", "A=B", "x.xml"] takes its files from index 4.
            if (args.Length >= 3 && args[0] == "--by-vehicle-type")
            {
                var hasTypes = args[2] == "--types";
                // With --types present, fewer than five arguments would leave no file to convert.
                if (hasTypes && args.Length < 5) return Usage("txc-to-cif");
                var types = hasTypes ? Pairs(args[3]) : new Dictionary<string, string>();
                var files = args.Skip(hasTypes ? 4 : 2).ToList();
                // The output folder is created before the helper writes into it.
                Directory.CreateDirectory(args[1]);
                var result = TXCtoCIFHelper.TXCtoCifByVehicleType(files, args[1], types, new List<string>(), withStopLoading: true);
                Report("Written", result.ResultFiles, f => $"{Path.GetFileName(f.Key)} ({f.Value})");
                Report("Problems", result.Exceptions, e => $"{e.Key}: {e.Value}");
                return 0;
            }

            if (args.Length != 2) return Usage("txc-to-cif");
            var importer = new TransXChangeImporter(args[0]);
            var txc = importer.Import();
            var converter = new Privora.IO.Core.Helper.TXCToCIF.Converter(txc);
            if (!converter.CanConvert()) return NothingToConvert(args[0]);
            var network = converter.Convert(withStopLoading: true);
            // Only the QL flag is set, so the stops go out as QL records together with the
            // journeys.
            var lines = network.ToStringList(hasQLs: true);
            File.WriteAllLines(args[1], lines);
            _out.WriteLine($"Written {args[1]}: {network.Journeys.Count} journeys, {network.QLGroups.Count} stops");
            return 0;
        }

        private int TxcToLite(string[] args)
        {
            // A --types pair counts only as the last two arguments, and it is cut off before the
            // count check. For example, six arguments ending in "--types m=V" leave four: the
            // file, two dates and a schema.
            var types = args.Length >= 5 && args[^2] == "--types" ? Pairs(args[^1]) : null;
            if (types != null) args = args[..^2];
            if (args.Length != 3 && args.Length != 4) return Usage("txc-to-lite");
            // With no schema argument, an empty string is passed.
            var network = ReadTxcNetwork(args[0], Date(args[1]), Date(args[2]), args.Length == 4 ? args[3] : "", types);
            _out.WriteLine($"Stops: {network.Stops.Count}, services: {network.Services.Count}, routes: {network.RouteHeaders.Count}, trips: {network.TripHeaders.Count}, times: {network.TripTimes.Count}");
            var stops = network.Stops.ToDictionary(s => s.StopId, s => s.Code);
            foreach (var route in network.RouteHeaders)
            {
                _out.WriteLine($"Route {route.Code} ({network.RouteDirections.FirstOrDefault(d => d.RouteDirectionId == route.RouteDirectionId)?.Name}): " +
                               string.Join(" ", network.RouteStops.Where(s => s.RouteHeaderId == route.RouteHeaderId).OrderBy(s => s.StopSequence).Select(s => stops[s.StopId])));
                foreach (var trip in network.TripHeaders.Where(t => t.RouteHeaderId == route.RouteHeaderId))
                    _out.WriteLine($"  Trip {trip.Code} {trip.VehicleType} days {string.Concat(trip.Monday, trip.Tuesday, trip.Wednesday, trip.Thursday, trip.Friday, trip.Saturday, trip.Sunday)}" +
                                   $" {trip.StartDate:yyyy-MM-dd} to {trip.EndDate:yyyy-MM-dd}: " +
                                   string.Join(" ", network.TripTimes.Where(t => t.TripHeaderId == trip.TripHeaderId).Select(t => $"{stops[t.StopId]}@{t.ArrivalTime:0000}/{t.DepartureTime:0000}")));
            }
            Report("Log", network.Logs, l => $"{l.Type}: {l.Description}");
            return 0;
        }

        /// <summary>
        /// A CIF file read for TransXChange: journeys of one route, direction and operator that
        /// share their stops, run times and days get one master (one journey pattern), and
        /// journey and service codes are made unique as TransXChange needs.
        /// </summary>
        private static PTNetwork ReadCifForTxc(string path)
        {
            // No pre-process steps are applied on this path.
            var network = new CIFImporter(path, new List<Command>()).Import();
            network.FindMasterJourneys(false);
            network.ReplaceDuplicatedJourneyIdentifierinPTnetworkForTXC();
            network.ReplaceDuplicatedServiceCodeinPTNetworkForTXC();
            return network;
        }

        /// <summary>The stops a CIF file lists in its QL/QB records, standing for NaPTAN.</summary>
        private static Dictionary<string, NaPTANStop> CifStops(PTNetwork network) =>
            network.QLGroups.Where(g => g.LLine != null && g.BLine != null)
                .GroupBy(g => g.LLine.Location).Select(g => g.First())
                .ToDictionary(g => g.LLine.Location, g => new NaPTANStop
                {
                    ATCOCode = g.LLine.Location, CommonName = g.LLine.FullLocation,
                    Easting = Number(g.BLine.Easting), Northing = Number(g.BLine.Northing)
                });

        /// <summary>"A=B,C=D" as a dictionary.</summary>
        private static Dictionary<string, string> Pairs(string text) =>
            text.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");

        /// <summary>
        /// The exit code is 1, which tells this apart from the usage failures.
        /// </summary>
        private int NothingToConvert(string path)
        {
            _out.WriteLine($"{path} has no journeys to convert.");
            return 1;
        }
    }
}
