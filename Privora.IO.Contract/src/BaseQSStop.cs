using System;

namespace Privora.IO.Contract
{
    /// <summary>
    /// Base class for a QS stop (QI, QT and QO)
    /// </summary>
    [Serializable]
    public abstract class BaseQSStop : BaseLine
    {
        /// <summary>
        /// Gets the type family.
        /// </summary>
        /// <value>
        /// The type family.
        /// </value>
        public override CIFLineTypeFamily TypeFamily => CIFLineTypeFamily.QS;

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        public string Location
        {
            get
            {
                // Columns 2-13 hold the space-padded location. Trailing spaces are trimmed on
                // read.
                return this.Line.Substring(2, 12).Trim();
            }

            set
            {
                // The value is cut to 12 characters and left-aligned to width 12, so the line
                // length is kept. A null value throws.
                this.ChangeLineByIndex(2, $"{(value.Length > 12 ? value.Substring(0, 12) : value),-12}", 12);
            }
        }

        /// <summary>
        /// Gets generic valid time in the QS type file line. QI->Arrival, QO->Departure.
        /// </summary>
        /// <value>
        /// Generic time.
        /// </value>
        /// <exception cref="System.NotSupportedException">Stop line is not valid</exception>
        public DateTime GenericTime
        {
            get
            {
                // The time is chosen by concrete type: QI and QT give arrival, QO gives departure.
                // Any other subclass throws.
                if (this is QILine)
                {
                    return (this as QILine).PublishedArrivalTime;
                }

                if (this is QOLine)
                {
                    return (this as QOLine).PublishedDepartureTime;
                }

                if (this is QTLine)
                {
                    return (this as QTLine).PublishedArrivalTime;
                }

                throw new NotSupportedException("Stop line is not valid");
            }
        }

        /// <summary>
        /// Gets or sets the bay number.
        /// </summary>
        /// <value>
        /// The bay number.
        /// </value>
        public virtual string BayNumber
        {
            get
            {
                // Reads columns 18-20 without trimming.
                return this.Line.Substring(18, 3);
            }

            set
            {
                // The value is written as given. Anything not exactly three characters long
                // changes the line length.
                this.ChangeLineByIndex(18, value, 3);
            }
        }

        /// <summary>
        /// Gets or sets the timing point indicator.
        /// </summary>
        /// <value>
        /// The timing point indicator.
        /// </value>
        public virtual CIFTimingPointIndicator TimingPointIndicator
        {
            get
            {
                // Reads columns 21-22. Unlike the fare stage, an unparsable value here throws.
                return (CIFTimingPointIndicator)Enum.Parse(typeof(CIFTimingPointIndicator), this.Line.Substring(21, 2), true);
            }

            set
            {
                this.ChangeLineByIndex(21, value.ToString(), 2);
            }
        }

        /// <summary>
        /// Gets or sets the fare stage indicator.
        /// </summary>
        /// <value>
        /// The fare stage indicator.
        /// </value>
        public virtual CIFFareStageIndicator FareStageIndicator
        {
            get
            {
                try
                {
                    // Reads columns 23-24. A parse failure or a short line falls back to F0.
                    return (CIFFareStageIndicator)Enum.Parse(typeof(CIFFareStageIndicator), this.Line.Substring(23, 2), true);
                }
                catch
                {
                    return CIFFareStageIndicator.F0;
                }
            }

            set
            {
                this.ChangeLineByIndex(23, value.ToString(), 2);
            }
        }

        /// <summary>
        /// Gets or sets the different time field time if it is time running backwards. (Arrival time for QT, QI, Departure time for QO)
        /// </summary>
        /// <value>
        /// The different time field.
        /// </value>
        public virtual DateTime TimeForTimeRunningBackward { get; set; }

        /// <summary>
        /// Gets or sets the journey pattern section links reference.
        /// </summary>
        /// <value>
        /// The journey pattern section links reference.
        /// </value>
        public string JourneyPatternSectionLinksRef { get; set; }

        /// <summary>
        /// Gets or sets the wait time.
        /// </summary>
        /// <value>
        /// The wait time between arrival and departure. If the publised time is derived from RTIG, this contains the running time
        /// </value>
        public int WaitTime { get; protected set; }

        /// <summary>
        /// Gets or sets the priv stop location.
        /// Returns the previous stop location.If the previous location is empty null is returned.
        /// </summary>
        /// <value>
        /// The priv stop location.
        /// </value>
        public string PrivStopLocation { get; set; }

        /// <summary>
        /// Gets or sets the priv stop activity flag.
        /// </summary>
        /// <value>
        /// The priv stop activity flag.
        /// </value>
        public CIFActivity PrivStopActivityFlag { get; set; }

        /// <summary>
        /// Gets or sets the timing point indicator.
        /// </summary>
        /// <value>
        /// The timing point indicator.
        /// </value>
        public CIFTimingPointIndicator PrivStopTimingPointIndicator { get; set; }

        /// <summary>
        /// Gets or sets the journey pattern section ref.
        /// </summary>
        /// <value>
        /// The journey pattern section ref.
        /// </value>
        public string JourneyPatternSectionRef { get; set; }

        /// <summary>
        /// Gets or sets the run time.
        /// </summary>
        /// <value>
        /// The run time.
        /// </value>
        public int RunTime { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseQSStop"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        protected BaseQSStop(string line)
            : base(line)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseQSStop"/> class.
        /// </summary>
        protected BaseQSStop()
        {
            // Only this constructor sets JourneyPatternSectionRef. The other constructors leave it
            // null.
            this.JourneyPatternSectionRef = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseQSStop"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="location">The location.</param>
        /// <param name="bayNumber">The bay number.</param>
        /// <param name="timingPointIndicator">The timing point indicator.</param>
        /// <param name="fareStageIndicator">The fare stage indicator.</param>
        protected BaseQSStop(
            CIFLineType type,
            string location,
            string bayNumber,
            CIFTimingPointIndicator timingPointIndicator,
            CIFFareStageIndicator fareStageIndicator)
        {
            // Type is written first into the blank line, and then each field is written over its
            // own columns.
            this.Type = type;
            this.Location = location;
            this.BayNumber = bayNumber;
            this.TimingPointIndicator = timingPointIndicator;
            this.FareStageIndicator = fareStageIndicator;
        }

        /// <summary>
        /// Determines whether [has same pattern timing link] [the specified second stop].
        /// </summary>
        /// <param name="secondStop">The second stop.</param>
        /// <returns>
        ///   <c>true</c> if [has same pattern timing link] [the specified second stop]; otherwise, <c>false</c>.
        /// </returns>
        public bool HasSamePatternTimingLink(BaseQSStop secondStop)
        {
            // Two stops share a timing link when the previous location, run time, wait time and
            // previous activity all match. Strings compare by value, and two null previous
            // locations count as equal.
            return !(secondStop.PrivStopLocation != this.PrivStopLocation)
                && secondStop.RunTime == this.RunTime
                && secondStop.WaitTime == this.WaitTime
                && secondStop.PrivStopActivityFlag == this.PrivStopActivityFlag;
        }
    }
}
