namespace Privora.IO.Contract
{
    using System;

    /// <summary>
    /// This class describes the CIF QP line.
    /// </summary>
    [Serializable]
    public class QPLine : BaseLine
    {
        /// <summary>
        /// Gets the length of the valid.
        /// </summary>
        /// <value>
        /// The length of the valid.
        /// </value>
        public override int ValidLength => 103;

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
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        public string Code
        {
            get
            {
                // Math.Min allows lines shorter than 7 characters to be read.
                return this.Line.Substring(3, Math.Min(4, this.Line.Length - 3));
            }

            set
            {
                this.ChangeLineByIndex(3, $"{(value.Length > 4 ? value.Substring(0, 4) : value),-4}", 4);
            }
        }

        /// <summary>
        /// Gets or sets the short name.
        /// </summary>
        /// <value>
        /// The short name.
        /// </value>
        public string ShortName
        {
            get
            {
                // Each getter returns empty unless the line reaches the end of that field. For
                // example, a 40-character line has a short name but an empty legal name.
                return this.Line.Length < 31
                           ? string.Empty
                           : this.Line.Substring(7, 24);
            }

            set
            {
                // Short name is columns 7-30, cut and left-padded to 24 characters.
                this.ChangeLineByIndex(7, $"{(value.Length > 24 ? value.Substring(0, 24) : value),-24}", 24);
            }
        }

        /// <summary>
        /// Gets or sets the name of the legal.
        /// </summary>
        /// <value>
        /// The name of the legal.
        /// </value>
        public string LegalName
        {
            get
            {
                return this.Line.Length < 79
                           ? string.Empty
                           : this.Line.Substring(31, 48);
            }

            set
            {
                // Legal name is columns 31-78, 48 characters wide.
                this.ChangeLineByIndex(31, $"{(value.Length > 48 ? value.Substring(0, 48) : value),-48}", 48);
            }
        }

        /// <summary>
        /// Gets or sets the enquiry phone.
        /// </summary>
        /// <value>
        /// The enquiry phone.
        /// </value>
        public string EnquiryPhone
        {
            get
            {
                return this.Line.Length < 91
                           ? string.Empty
                           : this.Line.Substring(79, 12);
            }

            set
            {
                // Phone numbers are right-aligned in 12 columns, so short numbers get leading
                // spaces. The getter does not trim them.
                this.ChangeLineByIndex(79, $"{(value.Length > 12 ? value.Substring(0, 12) : value),12}", 12);
            }
        }

        /// <summary>
        /// Gets or sets the contact phone.
        /// </summary>
        /// <value>
        /// The contact phone.
        /// </value>
        public string ContactPhone
        {
            get
            {
                return this.Line.Length < 103
                           ? string.Empty
                           : this.Line.Substring(91, 12);
            }

            set
            {
                // Contact phone is columns 91-102, ending at the record length of 103.
                this.ChangeLineByIndex(91, $"{(value.Length > 12 ? value.Substring(0, 12) : value),12}", 12);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QPLine"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        public QPLine(string line)
            : base(line)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QPLine"/> class.
        /// </summary>
        public QPLine()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QPLine"/> class.
        /// </summary>
        /// <param name="transactionType">Type of the transaction.</param>
        /// <param name="code">The code.</param>
        /// <param name="shortName">Short name of the .</param>
        /// <param name="legalName">Name of the legal.</param>
        /// <param name="enquiryPhone">The enquiry phone.</param>
        /// <param name="contactPhone">The contact phone.</param>
        public QPLine(
            string transactionType,
            string code,
            string shortName,
            string legalName,
            string enquiryPhone,
            string contactPhone)
        {
            this.Type = CIFLineType.QP;
            this.TransactionType = transactionType;
            this.Code = code;
            this.ShortName = shortName;
            this.LegalName = legalName;
            // A null or empty phone keeps the value already present. In a fresh record that is
            // empty, and it is then written as 12 spaces.
            this.EnquiryPhone = !string.IsNullOrEmpty(enquiryPhone) ? enquiryPhone : this.EnquiryPhone;
            this.ContactPhone = !string.IsNullOrEmpty(contactPhone) ? contactPhone : this.ContactPhone;
        }
    }
}
