/*
 * Sets up an OLE DB reader for a workbook, building the Excel extended properties from the engine
 * and the header choice.
 */
using Privora.IO.Contract;

namespace Privora.IO.Core.Importers.Tabular
{
    public class ExcelImporter : NonSpatialFileImporter
    {
        public ExcelImporter(string filename, bool isFirstRowColumnNames = false, AccessReaderEngine accessReaderEngine = AccessReaderEngine.ADO) : base(filename, accessReaderEngine)
        {
            var version = accessReaderEngine == AccessReaderEngine.Jet ? "Excel 8.0" : "Excel 12.0";
            var header = isFirstRowColumnNames ? "HDR=YES" : "HDR=NO";
            // Example: ADO with a header row gives "Excel 12.0;HDR=YES;IMEX=1"; Jet picks "Excel
            // 8.0" instead.
            var extendedProperties = $"{version};{header};IMEX=1";

            switch (accessReaderEngine)
            {
                case AccessReaderEngine.Jet:
                case AccessReaderEngine.ADO:
                    DataReaderEngine = new ExcelOLEDBDataReader(filename, accessReaderEngine, extendedProperties);
                    break;
                // The proxy reader gets the same properties and passes the resulting connection
                // string to the child process.
                case AccessReaderEngine.ProxyOLEDB:
                    DataReaderEngine = new ProxyOLEDDataReader(filename, extendedProperties);
                    break;
            }
        }
    }
}
