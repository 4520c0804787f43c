using System;

namespace Privora.IO.Contract
{
    /// <summary>
    /// This class describes the CIF QD record.
    /// </summary>
    [Serializable]
    public class QDLine : BaseLine
    {
        /// <summary>
        /// Gets the length of the valid.
        /// </summary>
        /// <value>
        /// The length of the valid.
        /// </value>
        public override int ValidLength => 80;

        /// <summary>
        /// Gets the type family.
        /// </summary>
        /// <value>
        /// The type family.
        /// </value>
        public override CIFLineTypeFamily TypeFamily => CIFLineTypeFamily.QD;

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
                return this.Line.Substring(2, 1).Trim();
            }

            set
            {
                this.ChangeLineByIndex(2, value, 1);
            }
        }

        /// <summary>
        /// Gets or sets the operator.
        /// </summary>
        /// <value>
        /// The operator.
        /// </value>
        public string Operator
        {
            get
            {
                return this.Line.Substring(3, 4).Trim();
            }

            set
            {
                // Operator is columns 3-6, cut and padded to 4 characters.
                this.ChangeLineByIndex(3, $"{(value.Length > 4 ? value.Substring(0, 4) : value),-4}", 4);
            }
        }

        /// <summary>
        /// Gets or sets the route number id.
        /// </summary>
        /// <value>
        /// The route number id.
        /// </value>
        public string RouteNumberId
        {
            get
            {
                return this.Line.Substring(7, 4).Trim();
            }

            set
            {
                // Route number is columns 7-10, 4 characters wide.
                this.ChangeLineByIndex(7, $"{(value.Length > 4 ? value.Substring(0, 4) : value),-4}", 4);
            }
        }

        /// <summary>
        /// Gets or sets the route direction.
        /// </summary>
        /// <value>
        /// The route direction.
        /// </value>
        public CIFDirection RouteDirection
        {
            get
            {
                // Column 11 holds a single direction character, which is mapped by
                // QSLine.DirectionMapper.
                return QSLine.DirectionMapper(this.Line.Substring(11, 1));
            }

            set
            {
                // Only the first letter of the enum name is stored.
                this.ChangeLineByIndex(11, value.ToString()[0]);
            }
        }

        /// <summary>
        /// Gets or sets the route description.
        /// </summary>
        /// <value>
        /// The route description.
        /// </value>
        public string RouteDescription
        {
            get
            {
                // Math.Min lets a short line be read. For example, a 50-character line gives the
                // 38 characters from column 12 onward.
                return this.Line.Substring(12, Math.Min(68, this.Line.Length - 12)).Trim();
            }

            set
            {
                // A positive width right-aligns the text, so a short description gets leading
                // spaces. The getter trims them away.
                this.ChangeLineByIndex(12, $"{(value.Length > 68 ? value.Substring(0, 68) : value),68}", 68);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QDLine"/> class.
        /// </summary>
        public QDLine()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QDLine"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        public QDLine(string line)
            : base(line)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QDLine"/> class.
        /// </summary>
        /// <param name="opr">The opr.</param>
        /// <param name="routeNumberId">The route number id.</param>
        /// <param name="routeDirection">The route direction.</param>
        /// <param name="routeDescription">The route description.</param>
        public QDLine(string opr, string routeNumberId, CIFDirection routeDirection, string routeDescription)
        {
            this.Type = CIFLineType.QD;
            // Records built from values are always marked with transaction type "N".
            this.TransactionType = "N";
            this.Operator = opr;
            this.RouteNumberId = routeNumberId;
            this.RouteDirection = routeDirection;
            this.RouteDescription = routeDescription;
        }
    }
}
