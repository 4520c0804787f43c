/*
 * Plain data holders for import log entries: an ImportException holds a log type and a message,
 * and StopImportException adds the stop id the entry concerns. Neither derives from
 * System.Exception.
 */
namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    public class ImportException
    {
        public ImportException(Contract.CIF.Lite.LogType logtype, string msg) => (LogType, Message) = (logtype, msg);
        public Contract.CIF.Lite.LogType LogType { get; set; }
        public string Message { get; set; }
    }

    public class StopImportException : ImportException
    {
        public StopImportException(Contract.CIF.Lite.LogType logtype, string stopId, string msg) : base(logtype, msg)
        {
            StopId = stopId;
        }

        public string StopId { get; set; }
    }
}
