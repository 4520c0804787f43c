/*
 * Lists the tables, views and column names of an Access database through the inherited OLE DB
 * connection. Each method opens the shared connection, reads a schema table and closes the
 * connection in a finally block. The connection is therefore closed again even when the schema
 * call throws, and callers need no open or close order of their own.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Privora.IO.Contract;

namespace Privora.IO.Core.Importers.Tabular
{
    public class AccessOLEDBDataREader : OLEDDataReader
    {
        public AccessOLEDBDataREader(string filename, AccessReaderEngine accessReaderEngine, string extendedProperties = "", string password = "")
            : base(filename, accessReaderEngine, extendedProperties, password)
        {

        }

        public override List<string> GetColumnsNames(string dataHolderName)
        {
            try
            {
                OledbConnection.Open();
                // The restriction array filters the Columns schema by table name only, leaving
                // catalog, schema and column open; column index 3 of each row is read as the
                // column name.
                var columnSchemaTable = OledbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, dataHolderName, null });
                if (columnSchemaTable != null)
                {
                    return columnSchemaTable.Rows.Cast<DataRow>().Select(row => row[3].ToString()).ToList();
                }
            }
            finally
            {
                OledbConnection.Close();
            }
            // Reached when the provider returns no schema table: an empty list, whereas
            // GetDataHoldersNames returns null in the same case.
            return new List<string>();
        }


        public override List<string> GetDataHoldersNames()
        {
            try
            {
                OledbConnection.Open();
                // The tables are taken from the tables schema, restricted to the TABLE type.
                // Names containing "MSys" are left out as system tables.
                var schemaTables = OledbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                if (schemaTables != null)
                {
                    var tableRows = schemaTables.Select(" TABLE_NAME not like '%MSys%'").ToList();
                    // Views are added with no filter. The same name can appear more than
                    // once, so names are de-duplicated below.
                    tableRows.AddRange(OledbConnection.GetOleDbSchemaTable(OleDbSchemaGuid.Views, null).Select().ToList());

                    var retVal = new List<string>(tableRows.Count());

                    foreach (var row in tableRows)
                    {
                        var tableName = row["TABLE_NAME"].ToString();

                        // Keeps the first occurrence of each name, so tables come before views and
                        // schema order is kept.
                        if (!retVal.Contains(tableName))
                        {
                            retVal.Add(tableName);
                        }
                    }
                    return retVal;
                }
            }
            finally
            {
                OledbConnection.Close();
            }
            return null;
        }
    }
}
