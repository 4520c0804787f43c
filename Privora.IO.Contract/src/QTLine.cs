/*
 * Adds a published arrival time at offsets 14 to 17 to the BaseQSStop fields of a 25-character QT
 * stop line, and returns that time as TimeForTimeRunningBackward.
 */
using System;

namespace Privora.IO.Contract
{
    [Serializable]
    public class QTLine : BaseQSStop
    {
        public override int ValidLength { get { return 25; } }
        public DateTime PublishedArrivalTime { get { return CIFLine.StringToDateTime(Line.Substring(14, 4)); } set { ChangeLineByIndex(14, CIFLine.DateTimeToString(value, true), 4); } }
        public override DateTime TimeForTimeRunningBackward { get { return PublishedArrivalTime; } }

        public QTLine() : base() { }

        /// <summary>
        /// Reading the time and writing it back rewrites it in DateTimeToString's time form.
        /// </summary>
        public QTLine(String line) : base(line) { PublishedArrivalTime = PublishedArrivalTime; }

        public QTLine(string location, DateTime publishedArrivalTime, string bayNumber, CIFTimingPointIndicator timingPointIndicator, CIFFareStageIndicator fareStageIndicator) :
            base(CIFLineType.QT, location, bayNumber, timingPointIndicator, fareStageIndicator)  { PublishedArrivalTime = publishedArrivalTime; }
    }
}
