namespace Privora.IO.Contract
{
    using System;

    /// <summary>
    /// This class describes the CIF QC record.
    /// </summary>
    [Serializable]
    public class QCLine : BaseLine
    {
        /// <summary>
        /// Gets the length of the valid.
        /// </summary>
        /// <value>
        /// The length of the valid.
        /// </value>
        public override int ValidLength => 75;

        /// <summary>
        /// Gets or sets the type of the transaction.
        /// </summary>
        /// <value>
        /// The type of the transaction.
        /// </value>
        public string TransactionType
        {
            get
            {
                // Column 2 only; the value is trimmed, so a blank reads as empty.
                return this.Line.Substring(2, 1).Trim();
            }

            set
            {
                // The value is written as given. It must be exactly one character, or the line
                // length changes.
                this.ChangeLineByIndex(2, value, 1);
            }
        }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        public string Code
        {
            get
            {
                // Unlike TransactionType, Code is returned with its padding and is not trimmed.
                return this.Line.Substring(3, 12);
            }

            set
            {
                this.ChangeLineByIndex(3, $"{(value.Length > 12 ? value.Substring(0, 12) : value),-12}", 12);
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                // Name is columns 15-62, returned with its trailing padding.
                return this.Line.Substring(15, 48);
            }

            set
            {
                this.ChangeLineByIndex(15, $"{(value.Length > 48 ? value.Substring(0, 48) : value),-48}", 48);
            }
        }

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
                // Location is columns 63-74, returned with its trailing padding.
                return this.Line.Substring(63, 12);
            }

            set
            {
                this.ChangeLineByIndex(63, $"{(value.Length > 12 ? value.Substring(0, 12) : value),-12}", 12);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QCLine"/> class.
        /// </summary>
        public QCLine()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QCLine"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        public QCLine(string line)
            : base(line)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QCLine"/> class.
        /// </summary>
        /// <param name="transactionType">Type of the transaction.</param>
        /// <param name="code">The code.</param>
        /// <param name="name">The name.</param>
        /// <param name="location">The location.</param>
        public QCLine(string transactionType, string code, string name, string location)
        {
            // Type must be written first; the other fields follow at fixed offsets.
            this.Type = CIFLineType.QC;
            this.TransactionType = transactionType;
            this.Code = code;
            this.Name = name;
            this.Location = location;
        }
    }
}
