/*
 * Opens a dBASE file for querying through a chosen OLE DB reader and reports the file name,
 * extension included, as its only data holder.
 */
using System.Collections.Generic;
using System.IO;
using Privora.IO.Contract;

namespace Privora.IO.Core.Importers.Tabular
{
    [System.Serializable]
    public class DBFImporter : QueryableImporter
    {
        public DBFImporter(string filename, IOLEDBDataReader accessReaderEngine) : base(filename, accessReaderEngine)
        {
        }

        /// <summary>
        /// Jet and ADO both map to an OLEDDataReader whose .dbf branch points the data source at
        /// the file's folder with dBASE IV properties; ProxyOLEDB sends queries to the proxy
        /// process.
        /// </summary>
        public DBFImporter(string filename, AccessReaderEngine accessReaderEngine = AccessReaderEngine.ADO) : base(filename, accessReaderEngine)
        {
            switch (accessReaderEngine)
            {
                case AccessReaderEngine.Jet:
                case AccessReaderEngine.ADO:
                    DataReaderEngine = new OLEDDataReader(filename, accessReaderEngine, "");
                    break;
                case AccessReaderEngine.ProxyOLEDB:
                    DataReaderEngine = new ProxyOLEDDataReader(filename, "");
                    break;
            }
        }

        public override List<string> GetDataHoldersNames()
        {
            return new List<string> { $"{Path.GetFileName(Filename)}" };
        }
    }
}
