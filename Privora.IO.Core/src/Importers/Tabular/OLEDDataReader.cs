/*
 * Wraps an OLE DB connection to a file-based source and runs SELECT and scalar queries against it.
 * The constructor picks a data source by file extension and builds a connection string with
 * MakeConnectionString. The OledbConnection property then creates the connection lazily from that
 * string on first use. GetRows and GetRowsCount build bracketed SQL over a table name and run it
 * through ExecuteQuery, while the schema listing methods here return empty lists for subclasses to
 * replace.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using Privora.IO.Contract;
using NetMQ;

namespace Privora.IO.Core.Importers.Tabular
{
    public class OLEDDataReader : IOLEDBDataReader
    {
        private string _connectionString;

        protected OleDbConnection _oledbConn;
        protected AccessReaderEngine _accessReaderEngine;

        protected string _filePath;

        public OLEDDataReader(string filePath, AccessReaderEngine accessReaderEngine, string extendedProperties="", string password="")
        {
            _accessReaderEngine = accessReaderEngine;
            _filePath = filePath;
            string connStr = null;

            // Extension matching is case-insensitive. A path without extension gives an empty
            // string, which hits the default case and throws ArgumentException; a null path gives
            // a null extension and leaves ConnectionString null.
            var extension = Path.GetExtension(filePath);
            if (extension != null)
            {
                switch (extension.ToLower())
                {
                    case ".xls":
                    case ".xlsx":
                        connStr = MakeConnectionString(filePath, accessReaderEngine, extendedProperties, password);
                        break;
                    case ".mdb":
                    case ".accdb":
                        connStr = MakeConnectionString(filePath, accessReaderEngine, extendedProperties, password);
                        break;
                    // For .dbf and .csv the data source is the folder and each file in it is read
                    // as a table; the .dbf branch replaces the caller's extended properties with
                    // dBASE IV and passes no password.
                    case ".dbf":
                        connStr = MakeConnectionString(Path.GetDirectoryName(filePath), accessReaderEngine, "dBASE IV");
                        break;
                    case ".csv":
                        connStr = MakeConnectionString(Path.GetDirectoryName(filePath), accessReaderEngine, extendedProperties, password);
                        break;
                    default:
                        throw new ArgumentException($"The {extension} file type is no supported!");
                }
            }

            ConnectionString = connStr;
        }
        
        public static string MakeConnectionString(string datasource, AccessReaderEngine accessReaderEngine, string extendedProperties="", string password="")
        {
            // Jet selects the Jet 4.0 provider; every other engine value, ProxyOLEDB included,
            // selects ACE 12.0. Example: ACE with "Excel 12.0;HDR=YES;IMEX=1" and C:\a.xlsx gives
            // Provider=Microsoft.ACE.OLEDB.12.0;Extended Properties='Excel
            // 12.0;HDR=YES;IMEX=1';Data Source='C:\a.xlsx'.
            var provider = accessReaderEngine == AccessReaderEngine.Jet ? "Microsoft.Jet.OLEDB.4.0" : "Microsoft.ACE.OLEDB.12.0";
            var builder = new List<string>();
            if (!string.IsNullOrEmpty(provider))
            {
                builder.Add("Provider=" + provider);
            }
            if (!string.IsNullOrEmpty(extendedProperties))
            {
                builder.Add("Extended Properties='" + extendedProperties + "'");
            }

            if (!string.IsNullOrEmpty(password))
            {
                builder.Add("Persist Security Info=False;Jet OLEDB:Database Password=" + password);
            }

            if (!string.IsNullOrEmpty(datasource))
            {
                builder.Add("Data Source='" + datasource + "'");
            }

            return string.Join(";", builder);
        }

        public AccessReaderEngine Type => _accessReaderEngine;

        public virtual OleDbConnection OledbConnection
        {
            get
            {
                if (_oledbConn == null)
                {
                    _oledbConn = new OleDbConnection();
                }

                // The string is copied in only while the connection's own string is empty, so
                // changing ConnectionString after first access does not alter an existing
                // connection.
                if (_oledbConn.ConnectionString == "")
                {
                    _oledbConn.ConnectionString = ConnectionString;
                }

                return _oledbConn;
            }
            set { _oledbConn = value; }
        }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>
        /// The connection string.
        /// </value>
        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public virtual DataTable ExecuteQuery(string query)
        {
            var retVal = new DataTable();
            // Fill opens the connection if it is closed and closes it afterwards; the using block
            // then disposes the shared connection object.
            using (OledbConnection)
            {
                var adapter = new OleDbDataAdapter
                {
                    SelectCommand = new OleDbCommand(query, OledbConnection)
                };

                adapter.Fill(retVal);
            }
            return retVal;
        }

        public virtual int ExecuteScalar(string query)
        {
            using (OledbConnection)
            {
                if (OledbConnection.State == ConnectionState.Closed)
                {
                    OledbConnection.Open();
                }

                using (var command = new OleDbCommand(query, OledbConnection))
                {
                    var retVal = command.ExecuteScalar();
                    if (OledbConnection.State == ConnectionState.Open)
                    {
                        OledbConnection.Close();
                    }
                    // The cast needs the provider to return a boxed int; another numeric type
                    // throws InvalidCastException.
                    return (int)retVal;
                }
            }
        }

        public virtual DataTable GetRows(string dataHolderName, int numberOfRows)
        {

            // numberOfRows -1 reads all rows; any other value adds TOP n, so 5 gives SELECT top 5
            // * FROM [Sheet1$].
            var query = $" SELECT {(numberOfRows == -1 ? "" : $" top {numberOfRows} ")} * FROM [{dataHolderName.Replace("''","'")}] ";
            return ExecuteQuery(query);
        }

        public virtual int GetRowsCount(string dataHolderName)
        {
            var query = $"SELECT count(*) FROM [{dataHolderName.Replace("''", "'")}] ";
            var result = ExecuteQuery(query);
            // A value that does not parse as int gives 0.
            int.TryParse(result.Rows[0][0].ToString(), out var rc);
            return rc;
        }

        public virtual List<string> GetDataHoldersNames()
        {
            return new List<string>();
        }

        public virtual List<string> GetColumnsNames(string dataHolderName)
        {
            return new List<string>();
        }
    }
}
