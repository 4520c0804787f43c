/*
 * Categories of exceptions logged while reading timetable data.
 */
namespace Privora.IO.Contract.CIF.Lite
{
    public enum LogType
    {
        RouteHeaderException,
        ServiceException,
        ReferencesMissing,
        StopException,
        StopNotFoundException,
        RouteDirectionException,
        QSGroupStructureException,
        QLGroupStructureException,
        ATCOLineException,
        ZeroTimeButLongDistanceException,
        HighSpeedException,
        /// <summary>
        /// An unset LogType reads RouteHeaderException, not Default, since Default has the implicit
        /// value 11 from its place in the list.
        /// </summary>
        Default,
        BackwardTimingException,
        TXCSchemaValidationException
    }
}
