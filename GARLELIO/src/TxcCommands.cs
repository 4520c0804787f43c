using System;
using System.IO;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Core.Exporters;
using Privora.IO.Core.Helper.TXC;
using Privora.IO.Core.Importers;

namespace GARLELIO
{
    /// <summary>TransXChange jobs (T5): check a file, against a schema when one is given, and downgrade it to 2.1.</summary>
    public partial class Commands
    {
        private int TxcCheck(string[] args)
        {
            if (args.Length != 1 && args.Length != 2) return Usage("txc-check");
            var importer = new TransXChangeImporter(args[0]);
            // A schema is given only with a second argument; its problems are then printed below.
            var txc = importer.Import(args.Length == 2 ? args[1] : "");
            // The version and metadata readers open the file again by its path rather than using
            // the imported model.
            _out.WriteLine($"Schema version: {new TransXChangeVersionChecker(new[] { args[0] }).ReturnFirstVersionNumber()}");
            var meta = new TxcMetaDataReader().GetAllMetaData(args[0]);
            _out.WriteLine($"Operating period: {meta.StartDate:yyyy-MM-dd} to {meta.EndDate:yyyy-MM-dd}");
            _out.WriteLine($"Vehicle types: {string.Join(", ", meta.VehiclesTypes.Keys)}");
            // Removes the missed references from the imported model only; nothing is written back
            // to the file.
            var missed = new TxcReferencesChecker().CheckAndRemovedMissedReferences(txc);
            _out.WriteLine($"Missed services: {string.Join(" ", missed.Services)}; lines: {string.Join(" ", missed.Lines)}; " +
                $"journey patterns: {string.Join(" ", missed.JourneyPatterns)}; journey pattern sections: {string.Join(" ", missed.JourneyPatternSection)}; " +
                $"routes: {string.Join(" ", missed.Routes)}; route sections: {string.Join(" ", missed.RouteSection)}");
            _out.WriteLine($"Removed: {missed.NumberOfRemovedRoutes} routes, {missed.NumberOfRemovedJourneyPatterns} journey patterns, {missed.NumberOfRemovedVehicleJourneys} vehicle journeys");
            if (args.Length == 2)
            {
                _out.WriteLine($"Schema problems: {importer.Exceptions.Count}");
                importer.Exceptions.ForEach(e => _out.WriteLine("  " + e.Message));
            }
            return 0;
        }

        private int TxcDowngrade(string[] args)
        {
            if (args.Length != 2) return Usage("txc-downgrade");
            var txc = new TransXChangeImporter(args[0]).Import();
            // Changes txc in place, so it must run before the export.
            new TxcDowngradeHelper(txc, TXCVersion.V21).ConsistencyUpdate();
            new TransXChangeExporter().Export(txc, args[1]);
            // A null VehicleJourneys list prints as 0.
            _out.WriteLine($"Written {args[1]} (TransXChange {txc.SchemaVersion}, {txc.VehicleJourneys?.Count ?? 0} vehicle journeys)");
            return 0;
        }

        private int Usage(string name)
        {
            // Only the text before the first ':' of a command's usage is printed, e.g. "<in>
            // <out>: ..." prints "<in> <out>". Throws if name is not a registered command.
            _out.WriteLine($"Usage: GARLELIO {name} {_commands[name].Usage.Split(':')[0]}");
            return 2;
        }
    }
}
