/*
 * Gives a read-only view of a 60-character ZJ line. It carries a service reference, a track
 * number, origin and destination timetable rows, a term code, a depot, a journey Etm number, a
 * crew duty, a tendered/commercial flag and a fare-stage table, each trimmed from a fixed offset.
 */
using System;

namespace Privora.IO.Contract
{
    [Serializable]
    public class ZJLine : BaseLine
    {
        public override int ValidLength { get { return 60; } }
        /// <summary>
        /// Reports the QS family, not a family of its own.
        /// </summary>
        public override CIFLineTypeFamily TypeFamily { get { return CIFLineTypeFamily.QS; } }
        public string ServiceReference { get { return Line.Substring(2, 8).Trim(); } }
        public string TrackNumber { get { return Line.Substring(10, 3).Trim(); } }
        public string OriginTimetableRowIndex { get { return Line.Substring(13, 3).Trim(); } }
        public string DestTimetableRowIndex { get { return Line.Substring(16, 3).Trim(); } }
        public string TermCode { get { return Line.Substring(19, 6).Trim(); } }
        public string SameVehicleAs { get { return Line.Substring(25, 3).Trim(); } }
        public string DepotCode { get { return Line.Substring(28, 5).Trim(); } }
        public string JourneyEtmNumber { get { return Line.Substring(33, 8).Trim(); } }
        public string CrewDutyId { get { return Line.Substring(41, 8).Trim(); } }
        public string TenderedCommercial { get { return Line.Substring(49, 1).Trim(); } }
        public string FareStageTable { get { return Line.Substring(50, 9).Trim(); } }

        public ZJLine() : base() { }

        public ZJLine(String line) : base(line) { }
    }
}
