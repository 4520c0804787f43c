using System;
using System.Globalization;

namespace Privora.IO.Contract
{
    /// <summary>
    /// This class describes the CIF QE record.
    /// </summary>
    [Serializable]
    public class QELine : BaseLine
    {
        /// <summary>
        /// Gets the length of the valid.
        /// </summary>
        /// <value>
        /// The length of the valid.
        /// </value>
        public override int ValidLength => 19;

        /// <summary>
        /// Gets the type family.
        /// </summary>
        /// <value>
        /// The type family.
        /// </value>
        public override CIFLineTypeFamily TypeFamily => CIFLineTypeFamily.QS;

        /// <summary>
        /// Gets or sets the start of exceptional period.
        /// </summary>
        /// <value>
        /// The start of exceptional period.
        /// </value>
        public DateTime StartOfExceptionalPeriod
        {
            get
            {
                // The start date is columns 2-9, 8 characters wide.
                return CIFLine.StringToDateTime(this.Line.Substring(2, 8));
            }

            set
            {
                // The date is written back into the same 8 columns, so the formatted text must be
                // 8 characters long.
                this.ChangeLineByIndex(2, CIFLine.DateTimeToString(value, false), 8);
            }
        }

        /// <summary>
        /// Gets or sets the end of exceptional period.
        /// </summary>
        /// <value>
        /// The end of exceptional period.
        /// </value>
        public DateTime EndOfExceptionalPeriod
        {
            get
            {
                return CIFLine.StringToDateTime(this.Line.Substring(10, 8));
            }

            set
            {
                // The end date occupies columns 10-17.
                this.ChangeLineByIndex(10, CIFLine.DateTimeToString(value, false), 8);
            }
        }

        /// <summary>
        /// Gets or sets the operation code.
        /// </summary>
        /// <value>
        /// The operation code.
        /// </value>
        public CIFQEOperationCode OperationCode
        {
            get
            {
                // Only "1" in column 18 means Operate; any other character reads as NotOperate.
                return this.Line.Substring(18, 1) == "1" ? CIFQEOperationCode.Operate : CIFQEOperationCode.NotOperate;
            }

            set
            {
                if (value == CIFQEOperationCode.Operate)
                {
                    this.ChangeLineByIndex(18, '1');
                }
                else
                {
                    this.ChangeLineByIndex(18, '0');
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QELine"/> class.
        /// </summary>
        public QELine()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QELine"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        public QELine(string line)
            : base(line)
        {
            // Reading and writing the dates back reformats them in place. A date that does not
            // parse makes the constructor throw.
            this.StartOfExceptionalPeriod = this.StartOfExceptionalPeriod;
            this.EndOfExceptionalPeriod = this.EndOfExceptionalPeriod;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QELine"/> class.
        /// </summary>
        /// <param name="startOfExceptionalPeriod">The start of exceptional period.</param>
        /// <param name="endOfExceptionalPeriod">The end of exceptional period.</param>
        /// <param name="code">The code.</param>
        public QELine(DateTime startOfExceptionalPeriod, DateTime endOfExceptionalPeriod, CIFQEOperationCode code)
        {
            this.Type = CIFLineType.QE;
            this.StartOfExceptionalPeriod = startOfExceptionalPeriod;
            this.EndOfExceptionalPeriod = endOfExceptionalPeriod;
            this.OperationCode = code;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QELine"/> class.
        /// </summary>
        /// <param name="startOfExceptionalPeriod">The start of exceptional period.</param>
        /// <param name="endOfExceptionalPeriod">The end of exceptional period.</param>
        /// <param name="code">The code.</param>
        public QELine(string startOfExceptionalPeriod, string endOfExceptionalPeriod, CIFQEOperationCode code)
        {
            try
            {
                this.Type = CIFLineType.QE;
                // The dates are parsed with the current culture first.
                this.StartOfExceptionalPeriod = Convert.ToDateTime(startOfExceptionalPeriod);
                this.EndOfExceptionalPeriod = Convert.ToDateTime(endOfExceptionalPeriod);
                this.OperationCode = code;
            }
            catch (Exception)
            {
                // On any failure, parsing is retried with day-first en-GB formatting. A second
                // failure propagates to the caller.
                var dto = new CultureInfo("en-GB", false).DateTimeFormat;
                this.Type = CIFLineType.QE;
                this.StartOfExceptionalPeriod = Convert.ToDateTime(startOfExceptionalPeriod, dto);
                this.EndOfExceptionalPeriod = Convert.ToDateTime(endOfExceptionalPeriod, dto);
                this.OperationCode = code;
            }
        }
    }
}
