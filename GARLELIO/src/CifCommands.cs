using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Contract.Exceptions;
using Privora.IO.Core.Helper;
using Privora.IO.Core.Importers;
using LitePTNetwork = Privora.IO.Contract.CIF.Lite.PTNetwork;

namespace GARLELIO
{
    /// <summary>
    /// ATCO-CIF jobs: check and clean a CIF file (T1), read it into the Lite network (T2), convert
    /// PELVOTEC to CIF (T11); the check fills missing QD, QV and QL records with the generators
    /// (T12).
    /// </summary>
    public partial class Commands
    {
        private int CifCheck(string[] args)
        {
            var options = Options(args, 2, "--from", "--to", "--steps");
            // The --from and --to options count only as a pair: one without the other is refused,
            // because the dated import needs both ends of the period.
            if (options == null || options.ContainsKey("--from") != options.ContainsKey("--to")) return Usage("cif-check");
            // Without --steps the importer gets an empty step list.
            var steps = options.TryGetValue("--steps", out var stepsFile) ? new PreProcessImporter(stepsFile).Import() : new List<Command>();
            var importer = new CIFImporter(args[0], steps);
            var network = options.ContainsKey("--from")
                ? importer.Import(Date(options["--from"]), Date(options["--to"]))
                : importer.Import();
            // Master routes are looked for before any report reads network.MasterRoutes.
            network.FindMasterRoute();

            // The stops the file lists in its QL/QB records stand for NaPTAN.
            var stops = CifStops(network);
            // The speed check works from the Easting and Northing of the stops just collected. A
            // stop whose coordinates failed to parse has 0 for them.
            network.CalculateHighSpeedForJourneys(stops);

            _out.WriteLine($"Journeys: {network.Journeys.Count}, stops: {stops.Count}, pre-process steps: {steps.Count}");
            // High-speed and zero-time exceptions also sit in network.Exceptions; they are left
            // out here because each gets its own report below.
            Report("Import problems", network.Exceptions.Where(e => !(e is HighSpeedException) && !(e is ZeroTimeButLongDistanceException)),
                e => e is ShortLineLengthException s ? $"short {s.Type} line ({s.CurrentLength} of {s.ValidLength}): {s.Line}"
                    : e is QsIncompleteProblem q ? $"QS without QT before: {q.Line}" : e.GetType().Name);
            Report("Backward times", network.FindBackwardsTime(),
                b => $"{b.Operator} {b.RouteNumberId} {b.RouteDirection} journey {b.JourneyId} stop {b.StopOrder}: {b.FromStop} {b.FromTime:HH:mm} to {b.ToStop} {b.ToTime:HH:mm} ({b.RunTime} min)");
            Report("Date problems", network.FindDateProblems(), d => $"{d.Operator} {d.Id} {d.Start} to {d.End}: {d.RawLine}");
            Report("Week days outside the operating period", network.FindInconsistencyBetweenWeekdaysAndDaysofWorking(),
                d => $"{d.Operator} {d.Id} {d.Start:yyyy-MM-dd} to {d.End:yyyy-MM-dd}: {d.RawLine}");
            Report("High speed", network.Exceptions.OfType<HighSpeedException>(),
                h => $"{h.Operator} {h.IdLineName} {h.Direction}: {h.FirstStopCode} to {h.SecondStopCode} {h.Distance:0} m at {h.Speed:0} km/h");
            Report("Zero time, long distance", network.Exceptions.OfType<ZeroTimeButLongDistanceException>(),
                z => $"{z.Operator} {z.IdLineName} {z.Direction}: {z.FirstStopCode} to {z.SecondStopCode} {z.Distance:0} m");
            // This is materialised once because it feeds both the report and the QL generator. The
            // ToDictionary below throws if the same code appears twice.
            var missed = network.MissedNaptan(new HashSet<string>(stops.Keys)).ToList();
            Report("Missed NaPTAN codes", missed, m => m);
            Report("Master routes", network.MasterRoutes, m => $"{m.Id}: {string.Join(" ", m.Stops)}");

            // Stops without a QL/QB record get one named "Stop Not Found"; QD and QV records are
            // made when the file has none.
            network.QLGroups.AddRange(new QLGenerator().Create(missed.ToDictionary(m => m, m => new NaPTANStop { ATCOCode = m, CommonName = "Stop Not Found" }), new Dictionary<string, string>()));
            // The QD names come from the stops collected before the QL groups were added above, so
            // a code that only got a "Stop Not Found" group has no name in this dictionary.
            // Existing QD lines are kept as they are, never merged with generated ones.
            if (!network.QDLines.Any())
                network.QDLines.AddRange(new QDGenerator().Create(network.Journeys, stops.ToDictionary(s => s.Key, s => s.Value.CommonName)));
            if (!network.QVLines.Any())
                network.QVLines.AddRange(new QVGenerator().Create(network.Journeys.Select(j => j.Header.VehicleType).Distinct().ToList()));

            // Every record type is switched on, so the cleaned file carries all of them, including
            // the ones added above.
            var lines = network.ToStringList(hasATCOLine: true, hasQPs: true, hasQLs: true, hasQVs: true, hasQDs: true, hasQXs: true,
                hasQGs: true, hasQJs: true, hasQWs: true, hasQCs: true, hasZSs: true, hasZTs: true);
            // Any existing output file is overwritten.
            File.WriteAllLines(args[1], lines);
            _out.WriteLine($"Written {args[1]} ({lines.Count} lines)");
            return 0;
        }

        private int CifLite(string[] args)
        {
            if (args.Length != 1) return Usage("cif-lite");
            LitePTNetwork network = new LiteCIFImporter(args[0]).ImportSync();
            _out.WriteLine($"Stops: {network.Stops.Count}, services: {network.Services.Count}, routes: {network.RouteHeaders.Count}, trips: {network.TripHeaders.Count}, times: {network.TripTimes.Count}");
            // ToDictionary throws on a repeated StopId. A route stop whose StopId is not in this
            // map is printed as the bare id.
            var stops = network.Stops.ToDictionary(s => s.StopId, s => s.Code);
            foreach (var route in network.RouteHeaders)
            {
                // When no direction matches, the name in brackets is empty.
                _out.WriteLine($"Route {route.Code} ({network.RouteDirections.FirstOrDefault(d => d.RouteDirectionId == route.RouteDirectionId)?.Name}): " +
                               string.Join(" ", network.RouteStops.Where(s => s.RouteHeaderId == route.RouteHeaderId).OrderBy(s => s.StopSequence).Select(s => stops.TryGetValue(s.StopId, out var code) ? code : s.StopId.ToString())));
                foreach (var trip in network.TripHeaders.Where(t => t.RouteHeaderId == route.RouteHeaderId))
                    _out.WriteLine($"  Trip {trip.Code} {trip.VehicleType}{(trip.Suspend ? " suspended" : "")}: " +
                                   string.Join(" ", network.TripTimes.Where(t => t.TripHeaderId == trip.TripHeaderId).Select(t => $"{t.ArrivalTime:0000}/{t.DepartureTime:0000}")));
            }
            Report("Log", network.Logs, l => $"{l.Type}: {l.Description}");
            return 0;
        }

        private int PelvotecToCif(string[] args)
        {
            if (args.Length != 2) return Usage("pelvotec-to-cif");
            new Privora.IO.Core.Helper.PELVOTECToCIF.Converter(args[0], args[1]).Convert();
            // The journey count is taken from the written file: one QS line per journey.
            _out.WriteLine($"Written {args[1]} ({File.ReadLines(args[1]).Count(l => l.StartsWith("QS"))} journeys)");
            return 0;
        }

        private void Report<T>(string title, IEnumerable<T> items, Func<T, string> line)
        {
            // A null sequence reports a count of 0. Materialising once keeps the count and the
            // printed lines in agreement and enumerates the source only once.
            var list = items?.ToList() ?? new List<T>();
            _out.WriteLine($"{title}: {list.Count}");
            list.ForEach(i => _out.WriteLine("  " + line(i)));
        }

        /// <summary>
        /// The first <paramref name="fixedCount"/> arguments are positional; the rest are pairs of
        /// a known option and its value. Null when they are not.
        /// </summary>
        private static Dictionary<string, string> Options(string[] args, int fixedCount, params string[] known)
        {
            // The arguments after the fixed ones must form an even count. For example, with two
            // fixed arguments and five in all, the three left over make an odd count and give
            // null.
            if (args.Length < fixedCount || (args.Length - fixedCount) % 2 != 0) return null;
            var result = new Dictionary<string, string>();
            for (var i = fixedCount; i < args.Length; i += 2)
            {
                // An unknown option name rejects the whole line. The value is not checked, so
                // "--from --to" takes "--to" as the value of --from.
                if (!known.Contains(args[i])) return null;
                // When an option is repeated, the later value wins.
                result[args[i]] = args[i + 1];
            }
            return result;
        }

        /// <summary>
        /// Any format other than yyyy-MM-dd throws a FormatException.
        /// </summary>
        private static DateTime Date(string text) => DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// Text that does not parse, including empty text, becomes 0. The invariant culture means
        /// the decimal separator is always ".".
        /// </summary>
        private static double Number(string text) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;
    }
}
