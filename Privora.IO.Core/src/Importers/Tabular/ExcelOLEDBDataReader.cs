/*
 * Lists a workbook's sheet and range names from the OLE DB Tables schema, with no restriction, so
 * every entry in that schema is returned.
 */
using Privora.IO.Contract;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace Privora.IO.Core.Importers.Tabular
{
    public class ExcelOLEDBDataReader : OLEDDataReader
    {
        public ExcelOLEDBDataReader(string filename, AccessReaderEngine accessReaderEngine, string extendedProperties = "", string password = "")
            : base(filename, accessReaderEngine, extendedProperties, password)
        {

        }

        public override System.Collections.Generic.List<string> GetDataHoldersNames()
        {
            try
            {
                OledbConnection.Open();
                var schemaTables = OledbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);

                // Returns null, not an empty list, when the provider gives no schema table.
                return schemaTables == null ? null : schemaTables.Rows.Cast<DataRow>().Select(row => row["TABLE_NAME"].ToString()).ToList();
            }
            finally
            {
                // Errors from Close are swallowed so they cannot replace an exception raised in
                // the try block.
                try
                {
                    OledbConnection.Close();
                }
                catch
                {
                    //ignore errors
                }
            }
        }
    }
}
