// Stand-in for the GTFS library (a fork of itinero/GTFS, not served here): the target file the
// writers write rows to, and the CSV rules of the GTFS reference (comma separated, a field with a
// comma, quote or line break in double quotes with its quotes doubled, CRLF or LF line ends).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GTFS.IO
{
    public interface IGTFSTargetFile
    {
        /// <summary>True when the file already holds data.</summary>
        bool Exists { get; }

        void Clear();

        /// <summary>Writes one row; the fields are written as given, joined by commas.</summary>
        void Write(string[] row);

        void Close();
    }

    public class GTFSTargetFileStream : IGTFSTargetFile
    {
        private readonly Stream _stream;
        private readonly StreamWriter _writer;

        public GTFSTargetFileStream(Stream stream, string name)
        {
            _stream = stream;
            Name = name;
            _writer = new StreamWriter(stream, new UTF8Encoding(false));
        }

        public string Name { get; }

        public bool Exists
        {
            get
            {
                _writer.Flush();
                return _stream.Length > 0;
            }
        }

        public void Clear()
        {
            _writer.Flush();
            _stream.SetLength(0);
        }

        public void Write(string[] row)
        {
            _writer.Write(string.Join(",", row));
            _writer.Write("\r\n");
        }

        public void Close() => _writer.Dispose();
    }

    /// <summary>Reads and quotes the fields of GTFS CSV files.</summary>
    public static class GTFSCsv
    {
        /// <summary>The field as the reference requires it written: quoted only when needed.</summary>
        public static string Quote(string value)
        {
            if (value == null || value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>The rows of a CSV text; a quoted field may hold commas, doubled quotes and line breaks. Empty lines are skipped.</summary>
        public static IEnumerable<string[]> ReadRows(TextReader reader)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, rowStarted = false;
            int c;
            while ((c = reader.Read()) >= 0)
            {
                var ch = (char)c;
                if (quoted)
                {
                    if (ch != '"')
                        field.Append(ch);
                    else if (reader.Peek() == '"')
                        field.Append((char)reader.Read());
                    else
                        quoted = false;
                    continue;
                }
                switch (ch)
                {
                    case '"':
                        quoted = true;
                        rowStarted = true;
                        break;
                    case ',':
                        fields.Add(field.ToString());
                        field.Clear();
                        rowStarted = true;
                        break;
                    case '\r':
                    case '\n':
                        if (ch == '\r' && reader.Peek() == '\n')
                            reader.Read();
                        if (rowStarted || field.Length > 0)
                        {
                            fields.Add(field.ToString());
                            yield return fields.ToArray();
                        }
                        fields.Clear();
                        field.Clear();
                        rowStarted = false;
                        break;
                    default:
                        field.Append(ch);
                        break;
                }
            }
            if (rowStarted || field.Length > 0)
            {
                fields.Add(field.ToString());
                yield return fields.ToArray();
            }
        }
    }
}
