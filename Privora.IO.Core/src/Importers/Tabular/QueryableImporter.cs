/*
 * Importer base that lets callers run their own SQL through the configured reader: a select query
 * returns a DataTable, a scalar query an int.
 */
using System.Data;
using Privora.IO.Contract;

namespace Privora.IO.Core.Importers.Tabular
{
    public abstract class QueryableImporter : NonSpatialFileImporter
    {
        protected QueryableImporter(string filename, IOLEDBDataReader accessReaderEngine) : base(filename, accessReaderEngine)
        {
        }
        protected QueryableImporter(string filename, AccessReaderEngine accessReaderEngine) : base(filename, accessReaderEngine)
        {
        }

        /// <summary>
        /// The query text is passed on unchanged to the reader.
        /// </summary>
        public DataTable ExcuteSelectQuery(string query)
        {
            return DataReaderEngine.ExecuteQuery(query);
        }

        public int ExecuteScalar(string query)
        {
            return DataReaderEngine.ExecuteScalar(query);
        }

    }
}
