/*
 * Sets up reading of a delimited text file by building Text-driver extended properties from the
 * header flag and the delimiter. It then picks a CSV OLE DB reader for Jet and ADO or the proxy
 * reader for ProxyOLEDB.
 */
using System;
using System.Collections.Generic;
using Privora.IO.Contract;

namespace Privora.IO.Core.Importers.Tabular
{
    [Serializable()]
    public class TextImporter : NonSpatialFileImporter
    {
        public TextImporter(string filePath, bool hasHeader = false, char delimiter = ',', AccessReaderEngine accessReaderEngine = AccessReaderEngine.ADO) 
            : base(filePath, accessReaderEngine)
        {
            string extendedProperties;

            // The Text driver takes the delimiter as Delimited(x). Tab uses "TabDelimited".
            extendedProperties = $"FMT = Delimited({delimiter})";
            extendedProperties = delimiter != '\t' ? extendedProperties : "FMT = TabDelimited";

            // Example: hasHeader true with ';' gives "text;HDR=Yes;FMT = Delimited(;);", and a tab
            // with no header gives "text;HDR=No;FMT = TabDelimited;".
            extendedProperties = hasHeader ? "text;HDR=Yes;" + extendedProperties+";" : "text;HDR=No;" + extendedProperties+";";

            switch (accessReaderEngine)
            {
                case AccessReaderEngine.Jet:
                case AccessReaderEngine.ADO:
                    DataReaderEngine = new CsvOLEDBDataReader(filePath, accessReaderEngine, extendedProperties);
                    break;
                case AccessReaderEngine.ProxyOLEDB:
                    DataReaderEngine = new ProxyOLEDDataReader(filePath, extendedProperties);
                    break;
            }
            
        }

        /// <summary>
        /// Get the list of headers in the data file.
        /// </summary>
        /// <returns></returns>
        public List<string> GetColumnsNames()
        {
            // The empty name makes CsvOLEDBDataReader fall back to its single data holder; the
            // proxy reader sends the empty name as its query.
            return DataReaderEngine.GetColumnsNames("");
        }
    }
}
