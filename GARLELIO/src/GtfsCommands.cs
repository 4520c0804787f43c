using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using DateTimeProviders;
using GTFS;
using GTFS.Entities.Enumerations;
using GTFS.GTFSReadWriter;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Core.Extensions;
using Privora.IO.Core.Helper.GTFSToPTNetwork;
using Privora.IO.Core.Helper.PTNetworkToGTFS;
using Privora.IO.Core.Helper.TXC;
using Privora.IO.Core.Importers;
using Privora.IO.Core.Services;
using Converter = Privora.IO.Core.Helper.GTFSToPTNetwork.Converter;

namespace GARLELIO
{
    /// <summary>
    /// GTFS jobs (T8, T9): a GTFS feed to a Lite network with its fares, the metadata of a GTFS
    /// zip, and a Lite network to a GTFS zip with v1 or v2 fares.
    /// </summary>
    public partial class Commands
    {
        private int GtfsToLite(string[] args)
        {
            if (args.Length != 3) return Usage("gtfs-to-lite");
            var network = ReadGtfsNetwork(args[0], Date(args[1]), Date(args[2]));
            var stops = network.Stops.ToDictionary(s => s.StopId, s => s.Code);
            var directions = network.RouteDirections.ToDictionary(d => d.RouteDirectionId, d => d.Name);
            _out.WriteLine($"Stops: {network.Stops.Count}, services: {network.Services.Count}, route headers: {network.RouteHeaders.Count}, " +
                $"trips: {network.TripHeaders.Count}, trip times: {network.TripTimes.Count}, tickets: {network.UserTickets.Count}, logs: {network.Logs.Count}");
            foreach (var routeHeader in network.RouteHeaders)
            {
                // The indexers here throw KeyNotFoundException when a direction or stop id is
                // missing from the network's own lists.
                _out.WriteLine($"Route {routeHeader.Code} {directions[routeHeader.RouteDirectionId]} \"{routeHeader.Description}\": {string.Join(" ", routeHeader.RouteStops.Select(s => stops[s.StopId]))}");
                foreach (var trip in routeHeader.TripHeaders)
                {
                    var days = string.Concat(trip.Monday, trip.Tuesday, trip.Wednesday, trip.Thursday, trip.Friday, trip.Saturday, trip.Sunday);
                    _out.WriteLine($"  Trip {trip.Code} days {days}: {string.Join(" ", trip.TripTimes.Select(t => $"{stops[t.StopId]}@{t.DepartureTime:0000}"))}");
                }
                foreach (var ticket in routeHeader.UserTickets)
                    _out.WriteLine($"  Ticket {ticket.Name} ({ticket.CurrencyType}): {string.Join(" ", ticket.DestinationCombinations.Select(c => $"{stops[c.OriginStop.StopId]}-{stops[c.DestinationStop.StopId]} {c.Price?.ToString(CultureInfo.InvariantCulture)}"))}");
                foreach (var pass in routeHeader.Passes)
                    _out.WriteLine($"  Pass {pass.Name} ({pass.CurrencyType}): {pass.Price.ToString(CultureInfo.InvariantCulture)}");
            }
            network.Logs.ForEach(l => _out.WriteLine($"Log {l.Type}: {l.Description}"));
            return 0;
        }

        private int GtfsMetadata(string[] args)
        {
            if (args.Length != 1) return Usage("gtfs-metadata");
            var reader = new GTFSMetadataReader(new ZipService(), new CalendarReader(), new CalendarDateReader(), new RouteReader(), new FileSystem(), new LocalDateTimeProvider());
            var metadata = reader.GetGTFSMetadata(args[0]);
            _out.WriteLine($"Service dates: {metadata.StartDate:yyyy-MM-dd} to {metadata.EndDate:yyyy-MM-dd}");
            _out.WriteLine($"Route types: {string.Join(", ", metadata.RouteTypes ?? new List<RouteTypeExtended>())}");
            return 0;
        }

        private int LiteToGtfs(string[] args)
        {
            if (args.Length != 4 && args.Length != 5) return Usage("lite-to-gtfs");
            // The fares choice is lowercased, so "V1" works the same as "v1". With only four
            // arguments, no fares are written.
            var fares = args.Length == 5 ? args[4].ToLowerInvariant() : "none";
            var network = ReadLiteNetwork(args[0], Date(args[1]), Date(args[2]));
            // Every vehicle type except None is mapped to its default GTFS route type.
            var routeTypes = Enum.GetValues<VehicleType>().Where(v => v != VehicleType.None).ToDictionary(v => v, v => v.ToRouteTypeDefault());
            var converter = fares switch
            {
                "v1" => new PtNetworkToGTFSConverter(network, new GTFSFareV1Writer(), routeTypes),
                "v2" => new PtNetworkToGTFSConverter(network, new GTFSFareV2Writer(), routeTypes),
                "none" => new PtNetworkToGTFSConverter(network, routeTypes),
                _ => null
            };
            // A fares value other than none, v1 or v2 is refused with the usage.
            if (converter == null) return Usage("lite-to-gtfs");
            var feed = converter.Convert();
            new GTFSWriter().Write(feed, args[3], new ZipService());
            _out.WriteLine($"Written {args[3]}: {feed.Routes.Count()} routes, {feed.Trips.Count()} trips, {feed.StopTimes.Count()} stop times, " +
                $"{feed.FareAttributes.Count()} fare attributes, {feed.FareRules.Count()} fare rules, {feed.FareLegRules.Count()} fare leg rules, {feed.FareProducts.Count()} fare products");
            return 0;
        }

        /// <summary>A Lite network from ATCO-CIF (.cif), TransXChange (.xml) or GTFS (zip or folder), the last two over the dates given.</summary>
        private static PTNetwork ReadLiteNetwork(string path, DateTime start, DateTime end) => Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".cif" => new LiteCIFImporter(path).ImportSync(),
            ".xml" => ReadTxcNetwork(path, start, end),
            _ => ReadGtfsNetwork(path, start, end)
        };

        /// <summary>TransXChange as a Lite network for the days start to end; the converter takes the day after the last.</summary>
        private static PTNetwork ReadTxcNetwork(string path, DateTime start, DateTime end, string schema = "", Dictionary<string, string> vehicleMapping = null) =>
            new Privora.IO.Core.Helper.TXCToPT.Converter(new TxcReferencesChecker(), path, start, end.AddDays(1), schema, vehicleMapping: vehicleMapping).ConvertSync();

        /// <summary>Takes "--from yyyy-MM-dd --to yyyy-MM-dd" off the end of args: the dates a TransXChange or GTFS network is read over.</summary>
        private static string[] TakeDates(string[] args, out DateTime from, out DateTime to)
        {
            from = to = default;
            // Dates are taken only when they are exactly the last four arguments, in the order
            // --from and then --to. For example, [a, b, --from, d1, --to, d2] returns [a, b].
            // Otherwise args come back unchanged, and both dates are default(DateTime).
            if (args.Length < 4 || args[^4] != "--from" || args[^2] != "--to") return args;
            from = Date(args[^3]);
            to = Date(args[^1]);
            return args[..^4];
        }

        /// <summary>A GTFS feed (zip or folder) as a Lite network; each route type maps to its default vehicle type.</summary>
        private static PTNetwork ReadGtfsNetwork(string path, DateTime start, DateTime end)
        {
            var feed = new GTFSReader().Read(path);
            // There is one entry per distinct route type in the feed.
            var vehicleTypes = feed.Routes.Select(r => r.Type).Distinct().ToDictionary(t => t, t => t.ToVehicleTypeDefault());
            // The end date is passed unchanged; only ReadTxcNetwork adds a day to it.
            return new Converter(feed, vehicleTypes).Convert(start, end);
        }
    }
}
