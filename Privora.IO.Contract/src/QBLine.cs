namespace Privora.IO.Contract
{
    using System;
    using System.Globalization;

    /// <summary>
    /// This class describes the CIF QB record.
    /// </summary>
    [Serializable]
    public class QBLine : BaseLine
    {
        /// <summary>
        /// Gets the length of the valid.
        /// </summary>
        /// <value>
        /// The length of the valid.
        /// </value>
        public override int ValidLength => 79;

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
                // Longer values are cut to their first character so that the width stays 1.
                this.ChangeLineByIndex(2, value.Length > 1 ? value.Substring(0, 1) : value, 1);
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
                // Columns 3-14 are cut and left-padded to 12 characters.
                this.ChangeLineByIndex(3, $"{(value.Length > 12 ? value.Substring(0, 12) : value),-12}", 12);
            }
        }

        /// <summary>
        /// Gets or sets the easting.
        /// </summary>
        /// <value>
        /// The easting.
        /// </value>
        public string Easting
        {
            get
            {
                return this.Line.Substring(15, 8).Trim();
            }

            set
            {
                // Easting is columns 15-22, cut and padded to 8 characters.
                this.ChangeLineByIndex(15, $"{(value.Length > 8 ? value.Substring(0, 8) : value),-8}", 8);
            }
        }

        /// <summary>
        /// Gets or sets the northing.
        /// </summary>
        /// <value>
        /// The northing.
        /// </value>
        public string Northing
        {
            get
            {
                return this.Line.Substring(23, 8).Trim();
            }

            set
            {
                // Northing is columns 23-30, cut and padded to 8 characters.
                this.ChangeLineByIndex(23, $"{(value.Length > 8 ? value.Substring(0, 8) : value),-8}", 8);
            }
        }

        /// <summary>
        /// Gets or sets the name of the district.
        /// </summary>
        /// <value>
        /// The name of the district.
        /// </value>
        public string DistrictName
        {
            get
            {
                return this.Line.Substring(31, 24).Trim();
            }

            set
            {
                // District name is columns 31-54, 24 characters wide.
                this.ChangeLineByIndex(31, $"{(value.Length > 24 ? value.Substring(0, 24) : value),-24}", 24);
            }
        }

        /// <summary>
        /// Gets or sets the name of the town.
        /// </summary>
        /// <value>
        /// The name of the town.
        /// </value>
        public string TownName
        {
            get
            {
                return this.Line.Substring(55, 24).Trim();
            }

            set
            {
                // Town name is columns 55-78, ending at the record length of 79.
                this.ChangeLineByIndex(55, $"{(value.Length > 24 ? value.Substring(0, 24) : value),-24}", 24);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QBLine"/> class.
        /// </summary>
        public QBLine()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QBLine"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        public QBLine(string line)
            : base(line)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QBLine"/> class.
        /// </summary>
        /// <param name="transactionType">Type of the transaction.</param>
        /// <param name="location">The location.</param>
        /// <param name="easting">The easting.</param>
        /// <param name="northing">The northing.</param>
        /// <param name="districtName">Name of the district.</param>
        /// <param name="townName">Name of the town.</param>
        public QBLine(
            string transactionType,
            string location,
            double easting,
            double northing,
            string districtName,
            string townName)
        {
            this.Type = CIFLineType.QB;
            this.TransactionType = transactionType;
            this.Location = location;
            // double.ToString uses the invariant culture, and longer text is cut to 8 characters.
            // For example, 412345.75 is written as "412345.7".
            this.Easting = easting.ToString(CultureInfo.InvariantCulture);
            this.Northing = northing.ToString(CultureInfo.InvariantCulture);
            // A null or empty name keeps what the blank line already holds, which is spaces.
            this.DistrictName = string.IsNullOrEmpty(districtName) ? this.DistrictName : districtName;
            this.TownName = string.IsNullOrEmpty(townName) ? this.TownName : townName;
        }
    }
}
