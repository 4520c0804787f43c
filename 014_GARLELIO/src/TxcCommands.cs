using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Privora.IO.Contract;
using Privora.IO.Core.Exporters;
using Privora.IO.Core.Helper.TXC;

namespace GARLELIO
{
    /// <summary>TransXChange jobs (T5): check a file, downgrade it to 2.1.</summary>
    public partial class Commands
    {
        private int TxcCheck(string[] args)
        {
            if (args.Length != 1) return Usage("txc-check");
            _out.WriteLine($"Schema version: {new TransXChangeVersionChecker(args).ReturnFirstVersionNumber()}");
            var meta = new TxcMetaDataReader().GetAllMetaData(args);
            _out.WriteLine($"Operating period: {meta.StartDate:yyyy-MM-dd} to {meta.EndDate:yyyy-MM-dd}");
            _out.WriteLine($"Vehicle types: {string.Join(", ", meta.VehiclesTypes.Keys)}");
            var missed = new TxcReferencesChecker().CheckAndRemovedMissedReferences(ReadTxc(args[0]));
            _out.WriteLine($"Missed services: {string.Join(" ", missed.Services)}; lines: {string.Join(" ", missed.Lines)}; " +
                $"journey patterns: {string.Join(" ", missed.JourneyPatterns)}; journey pattern sections: {string.Join(" ", missed.JourneyPatternSection)}; " +
                $"routes: {string.Join(" ", missed.Routes)}; route sections: {string.Join(" ", missed.RouteSection)}");
            _out.WriteLine($"Removed: {missed.NumberOfRemovedRoutes} routes, {missed.NumberOfRemovedJourneyPatterns} journey patterns, {missed.NumberOfRemovedVehicleJourneys} vehicle journeys");
            return 0;
        }

        private int TxcDowngrade(string[] args)
        {
            if (args.Length != 2) return Usage("txc-downgrade");
            var txc = ReadTxc(args[0]);
            new TxcDowngradeHelper(txc, TXCVersion.V21).ConsistencyUpdate();
            new TransXChangeExporter().Export(txc, args[1]);
            _out.WriteLine($"Written {args[1]} (TransXChange {txc.SchemaVersion}, {txc.VehicleJourneys?.Count ?? 0} vehicle journeys)");
            return 0;
        }

        /// <summary>
        /// Reads the file as TransXChangeImporter.Import does; that importer stays out of the build
        /// until the TransXChange to CIF converter it also holds compiles.
        /// </summary>
        private static TransXChange ReadTxc(string path)
        {
            using (var reader = new StreamReader(path))
                return (TransXChange)new XmlSerializer(typeof(TransXChange)).Deserialize(reader);
        }

        private int Usage(string name)
        {
            _out.WriteLine($"Usage: GARLELIO {name} {_commands[name].Usage.Split(':')[0]}");
            return 2;
        }
    }
}
