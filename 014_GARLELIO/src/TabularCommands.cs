using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Core.Helper;
using Privora.IO.Core.Importers;
using Privora.IO.Core.Importers.Tabular;

namespace GARLELIO
{
    /// <summary>
    /// Tabular import (T13): the tables of a CSV, DBF, Excel (or Access) file through the OLE DB
    /// proxy, and selects through QueryableImporter; the stops-in-cluster and coach-reference
    /// imports of T12, which read through direct OLE DB (Windows only).
    /// </summary>
    public partial class Commands
    {
        private static NonSpatialFileImporter OpenTabular(string file, bool header)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".csv":
                    return new TextImporter(file, header, ',', AccessReaderEngine.ProxyOLEDB);
                case ".dbf":
                    return new DBFImporter(file, AccessReaderEngine.ProxyOLEDB);
                case ".mdb":
                case ".accdb":
                    return new AccessImporter(file, "", AccessReaderEngine.UseOLEDBProxy);
                default:
                    return new ExcelImporter(file, header, AccessReaderEngine.ProxyOLEDB);
            }
        }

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
            if ((rest.Length != 2 && rest.Length != 3) || !int.TryParse(rest[1], out var count)) return Usage("table-rows");
            using var importer = OpenTabular(rest[0], header);
            var table = rest.Length == 3 ? rest[2] : importer.GetDataHoldersNames().First();
            WriteTable(importer.GetRows(table, count));
            return 0;
        }

        private int TableSelect(string[] args)
        {
            if (args.Length != 2) return Usage("table-select");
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

        private void WriteTable(DataTable table)
        {
            _out.WriteLine(string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows)
                _out.WriteLine(string.Join(", ", row.ItemArray));
        }
    }
}
