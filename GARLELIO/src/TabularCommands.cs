using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Core.Helper;
using Privora.IO.Core.Helper.PTNetworkToGTFS;
using Privora.IO.Core.Helper.TicketMachine;
using Privora.IO.Core.Importers;
using Privora.IO.Core.Importers.Tabular;
using Privora.IO.Core.Importers.TicketMachine;
using Privora.IO.Core.Services;
using Service = Privora.IO.Contract.Model.TicketMachine.Service;

namespace GARLELIO
{
    /// <summary>
    /// Tabular import (T13): the tables of a CSV, DBF, Excel (or Access) file through the OLE DB
    /// proxy, and selects through QueryableImporter; the stops-in-cluster and coach-reference
    /// imports of T12 and the ticket-machine fare workbooks of T10, which read through direct
    /// OLE DB (Windows only).
    /// </summary>
    public partial class Commands
    {
        /// <summary>
        /// The extension decides the importer, case-insensitively. Any extension not listed, or
        /// none, is opened as Excel.
        /// </summary>
        private static NonSpatialFileImporter OpenTabular(string file, bool header)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".csv":
                    // Comma-separated; header says whether the first row holds the column names.
                    return new TextImporter(file, header, ',', AccessReaderEngine.ProxyOLEDB);
                case ".dbf":
                    return new DBFImporter(file, AccessReaderEngine.ProxyOLEDB);
                case ".mdb":
                case ".accdb":
                    // Access files ignore the header flag and use UseOLEDBProxy rather than
                    // ProxyOLEDB.
                    return new AccessImporter(file, "", AccessReaderEngine.UseOLEDBProxy);
                default:
                    return new ExcelImporter(file, header, AccessReaderEngine.ProxyOLEDB);
            }
        }

        /// <summary>
        /// --header may appear anywhere, and every copy of it is removed. E.g. ["a.csv",
        /// "--header", "5"] gives (["a.csv", "5"], true).
        /// </summary>
        private static (string[] Args, bool Header) HeaderFlag(string[] args) =>
            (args.Where(a => a != "--header").ToArray(), args.Contains("--header"));

        private int TableList(string[] args)
        {
            var (rest, header) = HeaderFlag(args);
            if (rest.Length != 1) return Usage("table-list");
            using var importer = OpenTabular(rest[0], header);
            foreach (var table in importer.GetDataHoldersNames())
            {
                _out.WriteLine($"{table}: {importer.GetRowsCount(table)} rows; columns: {string.Join(", ", importer.DataReaderEngine.GetColumnsNames(table))}");
            }
            return 0;
        }

        private int TableRows(string[] args)
        {
            var (rest, header) = HeaderFlag(args);
            // The row count must parse as an int. The optional third argument names the table.
            if ((rest.Length != 2 && rest.Length != 3) || !int.TryParse(rest[1], out var count)) return Usage("table-rows");
            using var importer = OpenTabular(rest[0], header);
            // Without a table name, the first table is used; First() throws when the file has
            // none.
            var table = rest.Length == 3 ? rest[2] : importer.GetDataHoldersNames().First();
            WriteTable(importer.GetRows(table, count));
            return 0;
        }

        private int TableSelect(string[] args)
        {
            if (args.Length != 2) return Usage("table-select");
            // Only importers that are QueryableImporter take a select. Others end with exit code
            // 2, the same code as a usage error.
            if (!(OpenTabular(args[0], false) is QueryableImporter importer))
            {
                _out.WriteLine("Selects run on DBF and Access files.");
                return 2;
            }
            WriteTable(importer.ExcuteSelectQuery(args[1]));
            return 0;
        }

        private int CifAdditionalQs(string[] args)
        {
            if (args.Length != 1) return Usage("cif-additional-qs");
            // The cast needs Import to return a List<StopsInCluster> for this file kind; anything
            // else throws InvalidCastException.
            var stops = (List<StopsInCluster>)new AdditionalQsImporter(args[0], AdditionalQsFiles.StopsInCluster).Import();
            new AdditionalQsGenerator().Create(stops).ForEach(q => _out.WriteLine(q.Line));
            return 0;
        }

        private int CoachReferences(string[] args)
        {
            if (args.Length != 1) return Usage("coach-references");
            new CoachReferenceImporter(args[0]).Import().ForEach(r => _out.WriteLine($"{r.ATCOCode} {r.NationalCoachCode}"));
            return 0;
        }

        private int FaresToGtfs(string[] args)
        {
            // Arguments: reader kind ("ticketer" or "vixerg"), input folder, output, two sheet
            // names, the value given to every service code, and an optional file of NaPTAN stops.
            if ((args.Length != 6 && args.Length != 7) || (args[0] != "ticketer" && args[0] != "vixerg")) return Usage("fares-to-gtfs");
            // One stop code per line, trimmed; repeats collapse. With no seventh argument the set
            // is empty.
            var naptanStops = new HashSet<string>(args.Length == 7 ? File.ReadAllLines(args[6]).Select(l => l.Trim()) : Enumerable.Empty<string>());
            // The two named sheets are passed both on their own and as the sheets that hold no
            // fares.
            var notFareSheets = new[] { args[3], args[4] };
            var services = new List<Service>();
            foreach (var file in FaresHelper.GetExcelFiles(args[1]))
            {
                BaseReader reader = args[0] == "ticketer"
                    ? new TicketerFareReader(file, args[3], args[4], notFareSheets, naptanStops)
                    : new VixErgFareReader(file, args[3], args[4], notFareSheets, naptanStops);
                var service = reader.ReadFareData();
                // A file that yields no service is skipped, but its exceptions are still printed.
                if (service != null) services.Add(service);
                reader.Exceptions.ForEach(e => _out.WriteLine($"{Path.GetFileName(file)}: {e.Message}"));
            }
            // Distinct is needed because ToDictionary throws on a repeated key. Every code maps to
            // the same sixth argument.
            var feed = new FaresToGtfsConverter(args[1], services, services.Select(s => s.Servicecode).Distinct().ToDictionary(c => c, c => args[5])).Convert();
            new ExtendedGTFSWriter().Write(feed, args[2], new ZipService());
            _out.WriteLine($"Written {args[2]}: {services.Count} services, {feed.FareProducts.Count()} fare products, {feed.FareAttributes.Count()} fares, {feed.FareStages.Count()} fare stages");
            return 0;
        }

        private void WriteTable(DataTable table)
        {
            // A header line of column names, then one line per row. Values are joined with ", "
            // and not quoted.
            _out.WriteLine(string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows)
                _out.WriteLine(string.Join(", ", row.ItemArray));
        }
    }
}
