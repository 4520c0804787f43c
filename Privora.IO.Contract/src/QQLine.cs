namespace Privora.IO.Contract
{
    using System;

    /// <summary>
    /// This class describes the CIF QQ line.
    /// </summary>
    [Serializable]
    public class QQLine : BaseLine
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
                // Each getter returns empty unless the line reaches the end of that field.
                return this.Line.Length < 31
                           ? string.Empty
                           : this.Line.Substring(7, 24);
            }

            set
            {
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
                // Phone numbers are right-aligned in 12 columns with leading spaces.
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
        /// Initializes a new instance of the <see cref="QQLine"/> class.
        /// </summary>
        public QQLine()
        {
        }
    }
}
