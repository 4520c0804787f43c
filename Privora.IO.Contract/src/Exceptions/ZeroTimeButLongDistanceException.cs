/*
 * Carries the details of an import problem where a run between two stops has a distance but zero
 * time. These are the operator, direction, line name, both stop codes, distance, one shared
 * arrival/departure time, the runtime, and the FromStopLine, ToStopLine and QsLine texts. All are
 * set through properties after construction, on top of CifImportException.
 */
using System;

namespace Privora.IO.Contract.Exceptions
{
    public class ZeroTimeButLongDistanceException : CifImportException
    {
        public string Operator { get; set; }
        public string Direction { get; set; }
        public string IdLineName { get; set; }
        public string FirstStopCode { get; set; }
        public string SecondStopCode { get; set; }
        public double Distance { get; set; }
        public DateTime ArrivalDepartureTime { get; set; }
        public int Runtime { get; set; }
        public string FromStopLine { get; set; }
        public string ToStopLine { get; set; }
        public string QsLine { get; set; }
    }
}
