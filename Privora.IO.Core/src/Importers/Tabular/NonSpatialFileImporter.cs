/*
 * Adds an IOLEDBDataReader to the importer base and forwards data holder, row and row-count
 * requests to it. One constructor takes a ready reader and rejects null. The other creates a plain
 * OLEDDataReader only for Jet and ADO, leaving DataReaderEngine null for other engines until a
 * subclass assigns one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using Privora.IO.Contract;

namespace Privora.IO.Core.Importers.Tabular
{
    /// <summary>
    /// Non spatial importer
    /// </summary>
    [Serializable()]
    public abstract class NonSpatialFileImporter : ImporterBase
    {
        /// <summary>
        ///     Gets or sets the data reader.
        /// </summary>
        /// <value>
        ///     The data reader.
        /// </value>
        public IOLEDBDataReader DataReaderEngine { get; set; }

        protected NonSpatialFileImporter(string path, IOLEDBDataReader engine) : base(path)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("Data Reader Engine cannot be null.");
            }

            DataReaderEngine = engine;
        }

        protected NonSpatialFileImporter(string path, AccessReaderEngine accessReaderEngine) : base(path)
        {
            switch (accessReaderEngine)
            {
                case AccessReaderEngine.Jet:
                case AccessReaderEngine.ADO:
                    DataReaderEngine = new OLEDDataReader(path, accessReaderEngine);
                    break;

            }
        }

        /// <summary>
        /// Importers such as DBFImporter override this and bypass the reader.
        /// </summary>
        public override List<string> GetDataHoldersNames()
        {
            return DataReaderEngine.GetDataHoldersNames();
        }

        /// <summary>
        /// Reads every row of the first data holder, since -1 makes the reader's query omit the TOP
        /// clause. Returns null when there are no holders; GetDataHoldersNames must not return null
        /// here, as Any is called on it.
        /// </summary>
        public virtual DataTable GetRows()
        {
            var dataHolderNames = GetDataHoldersNames();
            if (dataHolderNames.Any())
            {
                return GetRows(dataHolderNames.First(), -1);
            }

            return null;
        }

        public override DataTable GetRows(string dataHolderName, int numberOfRows)
        {
            return DataReaderEngine.GetRows(dataHolderName, numberOfRows);
        }


        public override int GetRowsCount(string dataHolderName)
        {
            return DataReaderEngine.GetRowsCount(dataHolderName);
        }

        [OnDeserializing()]
        private void OnDeserializingMethod(StreamingContext context) { }
    }
}
