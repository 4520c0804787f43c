/*
 * Carries the details of a speed problem raised during import. These are the operator, direction,
 * line name, the two stop codes, speed, distance, arrival and departure times, and the
 * FromStopLine, ToStopLine and QsLine texts. It adds no constructor, so all these values are set
 * through properties after CifImportException's parameterless constructor runs.
 */
using System;

namespace Privora.IO.Contract.Exceptions
{
    public class HighSpeedException : CifImportException
    {
        public string Operator { get; set; }
        public string Direction { get; set; }
        public string IdLineName { get; set; }
        public string FirstStopCode { get; set; }
        public string SecondStopCode { get; set; }
        public double Speed { get; set; }
        public double Distance { get; set; }
        public DateTime ArrivalTime { get; set; }
        public DateTime DepartureTime { get; set; }
        public string FromStopLine { get; set; }
        public string ToStopLine { get; set; }
        public string QsLine { get; set; }
    }
}
