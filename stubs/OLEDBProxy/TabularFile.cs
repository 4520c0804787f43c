// Part of the OLE DB proxy stand-in (see Program.cs): the tables of one file, read with served
// packages instead of OLE DB: CSV/text and Excel workbooks through ExcelDataReader, DBF through
// NetTopologySuite's DbfReader. Access databases it can't read. Table names are those the OLE DB
// providers give: "name#csv", the DBF file's name, "Sheet1$" ('My sheet$' when quoted). It runs
// SELECT [DISTINCT] [TOP n] * | count(*) | columns FROM [table] [WHERE filter] [ORDER BY columns],
// with the filter and the order evaluated by DataTable.Select.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ExcelDataReader;
using NetTopologySuite.IO.Esri.Dbf;

namespace OLEDBProxy
{
    internal class TabularFile
    {
        private static readonly Regex SelectPattern = new Regex(
            @"^\s*SELECT\s+(?<distinct>DISTINCT\s+)?(TOP\s+(?<top>\d+)\s+)?(?<list>.+?)\s+FROM\s+(?<table>\[[^\]]*\]|[^\s;]+)" +
            @"(\s+WHERE\s+(?<where>.+?))?(\s+ORDER\s+BY\s+(?<order>.+?))?\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private readonly string _path;
        private readonly List<DataTable> _tables;

        // ExcelDataReader reads older workbooks and text files in Windows code pages.
        static TabularFile() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        public TabularFile(string path, string connectionString)
        {
            _path = path;
            connectionString ??= "";
            var hdr = Regex.Match(connectionString, @"HDR\s*=\s*(?<h>\w+)", RegexOptions.IgnoreCase);
            // Without an HDR setting the first row is data here; the Jet and ACE providers treat
            // it as a header by default.
            var header = hdr.Success && hdr.Groups["h"].Value.Equals("YES", StringComparison.OrdinalIgnoreCase);
            var extension = Path.GetExtension(path).ToLowerInvariant();
            switch (extension)
            {
                case ".csv":
                case ".txt":
                    // Delimited(x) names the delimiter, TabDelimited a tab; plain Delimited is a comma.
                    var fmt = Regex.Match(connectionString, @"FMT\s*=\s*(?<tab>Tab)?Delimited(\((?<d>[^)])\))?", RegexOptions.IgnoreCase);
                    var delimiter = fmt.Groups["tab"].Success ? '\t' : fmt.Groups["d"].Success ? fmt.Groups["d"].Value[0] : ',';
                    using (var stream = File.OpenRead(path))
                    using (var reader = ExcelReaderFactory.CreateCsvReader(stream, new ExcelReaderConfiguration
                           { AutodetectSeparators = new[] { delimiter }, FallbackEncoding = Encoding.UTF8 }))
                        _tables = Read(reader, header, _ => Path.GetFileNameWithoutExtension(path) + "#" + extension.TrimStart('.'));
                    break;
                case ".xls":
                case ".xlsx":
                    using (var stream = File.OpenRead(path))
                    using (var reader = ExcelReaderFactory.CreateReader(stream))
                        _tables = Read(reader, header, sheet => Regex.IsMatch(sheet, @"^\w+$") ? sheet + "$" : $"'{sheet}$'");
                    break;
                case ".dbf":
                    using (var reader = new DbfReader(path, null))
                    {
                        var names = Enumerable.Range(0, reader.Fields.Count).Select(i => reader.Fields[i].Name).ToArray();
                        var rows = new List<object[]>();
                        while (reader.Read())
                            rows.Add(reader.Fields.GetValues());
                        _tables = new List<DataTable> { ToTable(Path.GetFileName(path), names, rows) };
                    }
                    break;
                default:
                    throw new NotSupportedException($"The OLE DB proxy stand-in can't read {extension} files.");
            }
        }

        public IEnumerable<string> TableNames => _tables.Select(t => t.TableName);

        /// <summary>The table of that name, with or without brackets, quotes, '$' or extension; the first for an empty name.</summary>
        public DataTable Table(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return _tables.First();
            var key = Key(name);
            return _tables.FirstOrDefault(t => Key(t.TableName) == key || Path.GetFileNameWithoutExtension(Key(t.TableName)) == key)
                ?? throw new Exception($"Table '{name.Trim().Trim('[', ']')}' not found in {Path.GetFileName(_path)}.");
        }

        public DataTable Select(string query)
        {
            var match = SelectPattern.Match(query ?? "");
            if (!match.Success)
                throw new NotSupportedException($"The OLE DB proxy stand-in runs only simple selects, not: {query}");
            var table = Table(match.Groups["table"].Value);
            var rows = table.Select(match.Groups["where"].Success ? match.Groups["where"].Value : null,
                match.Groups["order"].Success ? match.Groups["order"].Value : null);
            var list = match.Groups["list"].Value.Trim();
            if (Regex.IsMatch(list, @"^count\s*\(\s*\*\s*\)$", RegexOptions.IgnoreCase))
            {
                var count = new DataTable(table.TableName);
                count.Columns.Add("Expr1000", typeof(int));
                count.Rows.Add(rows.Length);
                return count;
            }
            var result = table.Clone();
            foreach (var row in rows)
                result.ImportRow(row);
            var distinct = match.Groups["distinct"].Success;
            if (list != "*" || distinct)
            {
                var columns = list == "*" ? result.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray()
                    : list.Split(',').Select(c => c.Trim().Trim('[', ']')).ToArray();
                result = new DataView(result).ToTable(table.TableName, distinct, columns);
            }
            if (!match.Groups["top"].Success)
                return result;
            var top = result.Clone();
            foreach (var row in result.Rows.Cast<DataRow>().Take(int.Parse(match.Groups["top"].Value)))
                top.ImportRow(row);
            return top;
        }

        private static string Key(string name) =>
            name.Trim().Trim('[', ']').Trim('\'').TrimEnd('$').Replace('#', '.').ToLowerInvariant();

        /// <summary>Each sheet (or the text file) as a table; without a header row the columns are F1, F2, ...</summary>
        private static List<DataTable> Read(IExcelDataReader reader, bool header, Func<string, string> tableName)
        {
            var tables = new List<DataTable>();
            do
            {
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    for (var i = 0; i < values.Length; i++)
                        values[i] = reader.GetValue(i);
                    rows.Add(values);
                }
                var width = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
                var names = Enumerable.Range(0, width)
                    .Select(i => header && rows.Count > 0 && i < rows[0].Length && !string.IsNullOrWhiteSpace(Convert.ToString(rows[0][i]))
                        ? Convert.ToString(rows[0][i], CultureInfo.InvariantCulture).Trim() : $"F{i + 1}").ToArray();
                tables.Add(ToTable(tableName(reader.Name), names, header ? rows.Skip(1).ToList() : rows));
            } while (reader.NextResult());
            return tables;
        }

        /// <summary>A column keeps its values' type when they all share it, and is text otherwise.</summary>
        private static DataTable ToTable(string name, string[] columns, List<object[]> rows)
        {
            var table = new DataTable(name);
            for (var i = 0; i < columns.Length; i++)
            {
                var present = rows.Select(r => i < r.Length ? r[i] : null).Where(v => v != null && v != DBNull.Value).ToList();
                // Mixed columns become text here; the ACE provider types a column from the first
                // rows it samples and gives null for values of another type unless IMEX=1.
                var type = present.Count > 0 && present.All(v => v.GetType() == present[0].GetType()) ? present[0].GetType() : typeof(string);
                var column = columns[i];
                for (var n = 2; table.Columns.Contains(column); n++)
                    column = columns[i] + n;
                table.Columns.Add(column, type);
            }
            foreach (var row in rows)
            {
                table.Rows.Add(Enumerable.Range(0, columns.Length).Select(i =>
                {
                    var value = i < row.Length ? row[i] : null;
                    if (value == null || value == DBNull.Value) return DBNull.Value;
                    return table.Columns[i].DataType == typeof(string) ? Convert.ToString(value, CultureInfo.InvariantCulture) : value;
                }).ToArray());
            }
            return table;
        }
    }
}
