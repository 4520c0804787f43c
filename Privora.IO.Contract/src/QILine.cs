using System;

namespace Privora.IO.Contract
{
    /// <summary>
    /// QI Stop in the journey pattern section
    /// </summary>
    [Serializable]
    public class QILine : BaseQSStop
    {
        /// <summary>
        /// Gets the length of the valid.
        /// </summary>
        /// <value>
        /// The length of the valid.
        /// </value>
        public override int ValidLength => 30;

        /// <summary>
        /// Gets the different time field.
        /// </summary>
        /// <value>
        /// The different time field.
        /// </value>
        public override DateTime TimeForTimeRunningBackward => this.PublishedArrivalTime;

        /// <summary>
        /// Gets or sets the published arrival time.
        /// </summary>
        /// <value>
        /// The published arrival time.
        /// </value>
        public DateTime PublishedArrivalTime
        {
            get
            {
                // Arrival is columns 14-17.
                return CIFLine.StringToDateTime(this.Line.Substring(14, 4));
            }

            set
            {
                this.ChangeLineByIndex(14, CIFLine.DateTimeToString(value, true), 4);
            }
        }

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
                try
                {
                    // Departure is columns 18-21.
                    return CIFLine.StringToDateTime(this.Line.Substring(18, 4));
                }
                catch (Exception exception)
                {
                    // This walks to the innermost exception and rethrows its message with the raw
                    // line appended. The original exception type and stack trace are lost.
                    for (; exception.InnerException != null; exception = exception.InnerException)
                    {
                    }

                    throw new Exception(exception.Message + "[" + this.Line + "]");
                }
            }

            set
            {
                this.ChangeLineByIndex(18, CIFLine.DateTimeToString(value, true), 4);
            }
        }

        /// <summary>
        /// Gets or sets the bay number.
        /// </summary>
        /// <value>
        /// The bay number.
        /// </value>
        public override string BayNumber
        {
            get
            {
                // A QI record carries two times and an activity flag, so its bay number sits at
                // column 23, not 18.
                return this.Line.Substring(23, 3);
            }

            set
            {
                this.ChangeLineByIndex(23, value, 3);
            }
        }

        /// <summary>
        /// Gets or sets the timing point indicator.
        /// </summary>
        /// <value>
        /// The timing point indicator.
        /// </value>
        public override CIFTimingPointIndicator TimingPointIndicator
        {
            get
            {
                // Reads columns 26-27. An unparsable value throws.
                return (CIFTimingPointIndicator)Enum.Parse(typeof(CIFTimingPointIndicator), this.Line.Substring(26, 2), true);
            }

            set
            {
                this.ChangeLineByIndex(26, value.ToString(), 2);
            }
        }

        /// <summary>
        /// Gets or sets the fare stage indicator.
        /// </summary>
        /// <value>
        /// The fare stage indicator.
        /// </value>
        public override CIFFareStageIndicator FareStageIndicator
        {
            get
            {
                try
                {
                    // A line shorter than 30 characters has no fare stage and reads as F0.
                    return this.Line.Length < 30
                               ? CIFFareStageIndicator.F0
                               : (CIFFareStageIndicator)Enum.Parse(
                                   typeof(CIFFareStageIndicator),
                                   this.Line.Substring(28, 2),
                                   true);
                }
                catch
                {
                    return CIFFareStageIndicator.F0;
                }
            }

            set
            {
                this.ChangeLineByIndex(28, value.ToString(), 2);
            }
        }

        /// <summary>
        /// Gets or sets the activity flag.
        /// </summary>
        /// <value>
        /// The activity flag.
        /// </value>
        public CIFActivity ActivityFlag
        {
            get
            {
                try
                {
                    // Column 22 holds the activity. An unknown value is rewritten to 'B' in Line
                    // itself, so reading this property can change the record.
                    if (!Enum.IsDefined(typeof(CIFActivity), this.Line.Substring(22, 1)))
                    {
                        this.ChangeLineByIndex(22, 'B');
                    }

                    return (CIFActivity)Enum.Parse(typeof(CIFActivity), this.Line.Substring(22, 1), true);
                }
                catch
                {
                    // On any failure, such as a short line, the same 'B' fallback is written and
                    // then parsed.
                    this.ChangeLineByIndex(22, 'B');
                    return (CIFActivity)Enum.Parse(typeof(CIFActivity), this.Line.Substring(22, 1), true);
                }
            }

            set
            {
                // Only the first letter of the enum name is stored.
                this.ChangeLineByIndex(22, value.ToString()[0]);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QILine"/> class.
        /// </summary>
        public QILine()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QILine"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        public QILine(string line)
            : base(line)
        {
            // For activity S, a departure of 00:00 is replaced by the arrival time before the wait
            // is computed.
            if (this.ActivityFlag == CIFActivity.S)
            {
                if (this.PublishedDepartureTime.Hour == 0 && this.PublishedDepartureTime.Minute == 0)
                {
                    this.PublishedDepartureTime = this.PublishedArrivalTime;
                }
            }

            // The wait is the number of minutes from arrival to departure. For example, arrival
            // 10:58 and departure 11:03 give 5.
            this.WaitTime = (int)this.PublishedDepartureTime.Subtract(this.PublishedArrivalTime).TotalMinutes;
            // A negative span wraps round. For example, arrival 23:58 and departure 00:03 on the
            // same day give -1435 total minutes. Their Minutes component is -55, and adding 60
            // below gives 5.
            this.WaitTime = this.WaitTime < 0
                                ? this.PublishedDepartureTime.Subtract(this.PublishedArrivalTime).Minutes
                                : this.WaitTime;
            this.WaitTime = this.WaitTime < 0 ? this.WaitTime + 60 : this.WaitTime;
            // Writing the times back normalises their text in the line.
            this.PublishedArrivalTime = this.PublishedArrivalTime;
            this.PublishedDepartureTime = this.PublishedDepartureTime;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QILine" /> class.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="publishedArrivalTime">The published arrival time.</param>
        /// <param name="publishedDepartureTime">The published departure time.</param>
        /// <param name="activity">The activity.</param>
        /// <param name="bayNumber">The bay number.</param>
        /// <param name="timingPointIndicator">The timing point indicator.</param>
        /// <param name="fareStageIndicator">The fare stage indicator.</param>
        public QILine(
            string location,
            DateTime publishedArrivalTime,
            DateTime publishedDepartureTime,
            CIFActivity activity,
            string bayNumber,
            CIFTimingPointIndicator timingPointIndicator,
            CIFFareStageIndicator fareStageIndicator)
            : base(CIFLineType.QI, location, bayNumber, timingPointIndicator, fareStageIndicator)
        {
            // Type, location, bay, timing point and fare stage are already set by the base constructor.
            this.PublishedArrivalTime = publishedArrivalTime;
            this.PublishedDepartureTime = publishedDepartureTime;
            this.ActivityFlag = activity;
        }
    }
}
