/*
 * Treats a single CSV file as one data holder and reads its column names by fetching one row. The
 * holder name is the file name without extension plus "#csv", which GetRows then uses as the table
 * name in its SELECT against the folder given as data source.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using Privora.IO.Contract;
using PointMap;

namespace Privora.IO.Core.Importers.Tabular
{
    public class CsvOLEDBDataReader : OLEDDataReader
    {
        public CsvOLEDBDataReader(string filename, AccessReaderEngine accessReaderEngine, string extendedProperties = "", string password = "") : base(filename, accessReaderEngine, extendedProperties, password)
        {
        }

        public override List<string> GetDataHoldersNames()
        {
            return new List<string> { Path.GetFileNameWithoutExtension(_filePath) +"#csv" };
        }
        public override List<string> GetColumnsNames(string dataHolderName)
        {
            var retVal = new List<string>();

            try
            {
                if (OledbConnection.State.Equals(ConnectionState.Open))
                {
                    OledbConnection.Open();
                }
                DataTable dtSchema = new DataTable();

                // An empty name falls back to the one name GetDataHoldersNames produces, so
                // TextImporter.GetColumnsNames can pass an empty string.
                if (string.IsNullOrEmpty(dataHolderName))
                {
                    var result = GetDataHoldersNames();
                    if (result != null && result.Any())
                    {
                        dataHolderName = result.First();
                    }
                }

                // GetRows with 1 issues SELECT top 1 *, so at most one data row is read; the
                // column names come from the resulting DataTable.
                dtSchema = GetRows(dataHolderName, 1);
                if (dtSchema != null && dtSchema.Columns.Count > 0)
                {
                    retVal.AddRange(from DataColumn column in dtSchema.Columns select column.ColumnName);
                }
                
                return retVal;
            }
            finally
            {
                OledbConnection.Close();
            }
        }

    }
}
