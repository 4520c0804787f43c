namespace Privora.IO.Contract
{
    using System;

    /// <summary>
    /// This class describes the CIF QL record.
    /// </summary>
    [Serializable]
    public class QLLine : BaseLine
    {
        /// <summary>
        /// Gets the length of the valid.
        /// </summary>
        /// <value>
        /// The length of the valid.
        /// </value>
        public override int ValidLength => 73;

        /// <summary>
        /// Gets the type family.
        /// </summary>
        /// <value>
        /// The type family.
        /// </value>
        public override CIFLineTypeFamily TypeFamily => CIFLineTypeFamily.QL;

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
                // Column 2 holds a one-character transaction type.
                return this.Line.Substring(2, 1).Trim();
            }

            set
            {
                // The value is written as given. It must be one character, or the line length
                // changes.
                this.ChangeLineByIndex(2, value, 1);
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
                return this.Line.Substring(3, 12).Trim();
            }

            set
            {
                // Location is columns 3-14, cut and padded to 12 characters.
                this.ChangeLineByIndex(3, $"{(value.Length > 12 ? value.Substring(0, 12) : value),-12}", 12);
            }
        }

        /// <summary>
        /// Gets or sets the full location.
        /// </summary>
        /// <value>
        /// The full location.
        /// </value>
        public string FullLocation
        {
            get
            {
                return this.Line.Substring(15, 48).Trim();
            }

            set
            {
                // Full location is columns 15-62, 48 characters wide.
                this.ChangeLineByIndex(15, $"{(value.Length > 48 ? value.Substring(0, 48) : value),-48}", 48);
            }
        }

        /// <summary>
        /// Gets or sets the gazetteer code.
        /// </summary>
        /// <value>
        /// The gazetteer code.
        /// </value>
        public string GazetteerCode
        {
            get
            {
                return this.Line.Substring(63, 1).Trim();
            }

            set
            {
                // Only the first character is written. An empty string throws.
                this.ChangeLineByIndex(63, value[0]);
            }
        }

        /// <summary>
        /// Gets or sets the type of the point.
        /// </summary>
        /// <value>
        /// The type of the point.
        /// </value>
        public string PointType
        {
            get
            {
                return this.Line.Substring(64, 1).Trim();
            }

            set
            {
                // Longer values are cut to one character.
                this.ChangeLineByIndex(64, value.Length > 1 ? value.Substring(0, 1) : value, 1);
            }
        }

        /// <summary>
        /// Gets or sets the national gazetteer id.
        /// </summary>
        /// <value>
        /// The national gazetteer id.
        /// </value>
        public string NationalGazetteerId
        {
            get
            {
                return this.Line.Substring(65, 8).Trim();
            }

            set
            {
                // National gazetteer id is columns 65-72, ending at the record length of 73.
                this.ChangeLineByIndex(65, $"{(value.Length > 8 ? value.Substring(0, 8) : value),-8}", 8);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QLLine"/> class.
        /// </summary>
        public QLLine()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QLLine"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        public QLLine(string line)
            : base(line)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QLLine"/> class.
        /// </summary>
        /// <param name="transactionType">Type of the transaction.</param>
        /// <param name="location">The location.</param>
        /// <param name="fullLocation">The full location.</param>
        /// <param name="pointType">Type of the point.</param>
        /// <param name="nationalGazetteerId">The national gazetteer id.</param>
        public QLLine(
            string transactionType,
            string location,
            string fullLocation,
            string pointType,
            string nationalGazetteerId)
        {
            this.Type = CIFLineType.QL;
            this.TransactionType = transactionType;
            this.Location = location;
            this.FullLocation = fullLocation;
            // The gazetteer code is always left blank in records built from values.
            this.GazetteerCode = " ";
            this.PointType = pointType;
            this.NationalGazetteerId = nationalGazetteerId;
        }
    }
}
