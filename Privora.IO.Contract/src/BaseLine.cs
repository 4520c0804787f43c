namespace Privora.IO.Contract
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// This class defines the base line.
    /// </summary>
    [Serializable]
    public class BaseLine
    {
        /// <summary>
        /// Gets or sets the line.
        /// </summary>
        /// <value>
        /// The line.
        /// </value>
        public string Line { get; set; }

        /// <summary>
        /// Checks whether current line is the valid lenght of CIF file format. Valid lengths of certain lines are given in implemented classes
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsValid => this.Line.Length == this.ValidLength;

        /// <summary>
        /// Gets the length of the valid.
        /// </summary>
        /// <value>
        /// The length of the valid.
        /// </value>
        public virtual int ValidLength => -1;

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public CIFLineType Type
        {
            get
            {
                try
                {
                    // The record type is the first two characters. A line shorter than two
                    // characters, or one whose prefix is not a CIFLineType name, reads as Uk.
                    // IsDefined is case-sensitive, so a lowercase prefix also gives Uk even though
                    // Parse ignores case.
                    return (CIFLineType)(this.Line.Length >= 2 && Enum.IsDefined(typeof(CIFLineType), this.Line.Substring(0, 2))
                        ? Enum.Parse(typeof(CIFLineType), this.Line.Substring(0, 2), true)
                        : CIFLineType.Uk);
                }
                catch
                {
                    // Any failure here, such as a null Line, reads as Uk instead of throwing.
                    return CIFLineType.Uk;
                }
            }

            set
            {
                // Writes the enum name over columns 0-1. A name that is not two characters long
                // would change the line length and shift every later field.
                this.ChangeLineByIndex(0, value.ToString(), 2);
            }
        }

        /// <summary>
        /// Gets the type family.
        /// </summary>
        /// <value>
        /// The type family.
        /// </value>
        public virtual CIFLineTypeFamily TypeFamily => CIFLineTypeFamily.UnknownFamily;

        /// <summary>
        /// Gets or sets the type of the PELVOTEC.
        /// </summary>
        /// <value>
        /// The type of the PELVOTEC.
        /// </value>
        public ATOCCIFLineType PELVOTECType
        {
            get
            {
                try
                {
                    // This follows the same two-character prefix rule as Type, checked against the
                    // PELVOTEC names. Unknown or short lines give UK.
                    var atoccifLineTypes = Enum.GetNames(typeof(ATOCCIFLineType)).ToList();
                    var lType = ATOCCIFLineType.UK;

                    if (this.Line.Length >= 2 && atoccifLineTypes.Contains(this.Line.Substring(0, 2)))
                    {
                        // The result of TryParse is ignored because Contains has already confirmed
                        // the name exists.
                        Enum.TryParse(this.Line.Substring(0, 2), out lType);
                    }

                    return lType;
                }
                catch
                {
                    return ATOCCIFLineType.UK;
                }
            }

            set
            {
                this.ChangeLineByIndex(0, value.ToString(), 2);
            }
        }

        /// <summary>
        /// Gets the type of the PELVOTEC family.
        /// </summary>
        /// <value>
        /// The type of the PELVOTEC family.
        /// </value>
        public virtual ATOCCIFLineTypeFamily PELVOTECTypeFamily => ATOCCIFLineTypeFamily.UnknownFamily;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseLine"/> class.
        /// </summary>
        public BaseLine()
        {
            // This is a virtual call, so the most derived ValidLength decides the length. A
            // fixed-length record starts as that many spaces, and the value constructors then
            // overwrite its fields in place.
            this.Line = new string(' ', this.ValidLength);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseLine"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        public BaseLine(string line)
        {
            // Input longer than ValidLength is cut to that length, while shorter input is kept as
            // it is. Field getters can therefore run past the end of a short line. For example, a
            // 35-character line given to QILine (length 30) keeps its first 30 characters.
            this.Line = this.ValidLength != -1 ? line.Substring(0, Math.Min(this.ValidLength, line.Length)) : line;
        }

        /// <summary>
        /// Changes the line by index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="c">The new character. </param>
        public void ChangeLineByIndex(int index, char c)
        {
            // The index must lie inside the current line. Replacing one character never changes
            // the line length.
            var stringBuilder = new StringBuilder(this.Line)
                {
                    [index] = c
                };

            this.Line = stringBuilder.ToString();
        }

        /// <summary>
        /// Changes the line by index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="newStr">The new string.</param>
        /// <param name="count">The length of new string.</param>
        public void ChangeLineByIndex(int index, string newStr, int count)
        {
            var stringBuilder = new StringBuilder(this.Line);

            // Replace only acts inside [index, index + count) and matches the text already there,
            // so that whole span is swapped for newStr. If newStr is not count characters long,
            // the line grows or shrinks and later fixed offsets move.
            stringBuilder.Replace(this.Line.Substring(index, count), newStr, index, count);
            this.Line = stringBuilder.ToString();
        }

        /// <summary>
        /// Replaces as many characters as newStr holds, from index on.
        /// </summary>
        public void ChangeLineByIndex(int index, string newStr) => ChangeLineByIndex(index, newStr, newStr.Length);
    }
}
