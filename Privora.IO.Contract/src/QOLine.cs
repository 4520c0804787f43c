using System;

namespace Privora.IO.Contract
{
    /// <summary>
    /// Class representing the origin location on a journey pattern section QO
    /// </summary>
    [Serializable]
    public class QOLine : BaseQSStop
    {
        /// <summary>
        /// Gets the length of the valid.
        /// </summary>
        /// <value>
        /// The length of the valid.
        /// </value>
        public override int ValidLength => 25;

        /// <summary>
        /// Gets or sets the published departure time.
        /// </summary>
        /// <value>
        /// The published departure time.
        /// </value>
        public DateTime PublishedDepartureTime
        {
            get
            {
                // Departure is columns 14-17.
                return CIFLine.StringToDateTime(this.Line.Substring(14, 4));
            }

            set
            {
                this.ChangeLineByIndex(14, CIFLine.DateTimeToString(value, true), 4);
            }
        }

        /// <summary>
        /// Gets the different time field.
        /// </summary>
        /// <value>
        /// The different time field.
        /// </value>
        public override DateTime TimeForTimeRunningBackward => this.PublishedDepartureTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="QOLine"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        public QOLine(string line)
            : base(line)
        {
            // An origin stop has no previous stop, so the previous location is null and the
            // previous activity is N.
            this.PrivStopLocation = null;
            this.PrivStopActivityFlag = CIFActivity.N;
            // Writing the departure back normalises its text in the line.
            this.PublishedDepartureTime = this.PublishedDepartureTime;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QOLine"/> class.
        /// </summary>
        public QOLine()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QOLine" /> class.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="publishedDepartureTime">The published departure time.</param>
        /// <param name="bayNumber">The bay number.</param>
        /// <param name="timingPointIndicator">The timing point indicator.</param>
        /// <param name="fareStageIndicator">The fare stage indicator.</param>
        public QOLine(
            string location,
            DateTime publishedDepartureTime,
            string bayNumber,
            CIFTimingPointIndicator timingPointIndicator,
            CIFFareStageIndicator fareStageIndicator)
            : base(CIFLineType.QO, location, bayNumber, timingPointIndicator, fareStageIndicator)
        {
            // Type, location, bay, timing point and fare stage are already set by the base constructor.
            this.PublishedDepartureTime = publishedDepartureTime;
        }
    }
}
