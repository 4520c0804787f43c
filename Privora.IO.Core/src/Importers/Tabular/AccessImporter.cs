/*
 * Opens an Access file for querying by choosing, in the constructor, the data reader that matches
 * the requested engine.
 */
using System;
using Privora.IO.Contract;

namespace Privora.IO.Core.Importers.Tabular
{
    /// <summary>
    /// Access importer for handling Access files.
    /// </summary>
    [Serializable()]
    public class AccessImporter : QueryableImporter
    {

        public AccessImporter(string filename, string password = "", AccessReaderEngine accessReaderEngine = AccessReaderEngine.UseOLEDB) : base(filename, accessReaderEngine)
        {
            // OLEDB and Jet share one reader that is told which engine to use, and the proxy
            // engine gets its own reader. This constructor assigns no reader for any other engine
            // value.
            switch (accessReaderEngine)
            {
                case AccessReaderEngine.UseOLEDB:
                case AccessReaderEngine.UseJet:
                    DataReaderEngine = new AccessOLEDBDataREader(filename, accessReaderEngine, "", password);
                    break;
                case AccessReaderEngine.UseOLEDBProxy:
                    DataReaderEngine = new ProxyOLEDDataReader(filename, "", password);
                    break;
            }
        }
    }
}
