namespace Privora.IO.Contract
{
    using System;

    /// <summary>
    /// This class describes the CIF QN record.
    /// </summary>
    [Serializable]
    public class QNLine : BaseLine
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
        public override CIFLineTypeFamily TypeFamily => CIFLineTypeFamily.QS;

        /// <summary>
        /// Gets or sets the note code.
        /// </summary>
        /// <value>
        /// The note code.
        /// </value>
        public string NoteCode
        {
            get
            {
                // Note code is columns 2-6, returned with its padding.
                return this.Line.Substring(2, 5);
            }

            set
            {
                // The value is padded to 5 characters but not cut. A longer code lengthens the
                // line and shifts the note text.
                this.ChangeLineByIndex(2, $"{value,-5}", 5);
            }
        }

        /// <summary>
        /// Gets or sets the note text.
        /// </summary>
        /// <value>
        /// The note text.
        /// </value>
        public string NoteText
        {
            get
            {
                // Math.Min allows lines shorter than 79 characters to be read. For example, a
                // 20-character line gives 13 characters of text.
                return this.Line.Substring(7, Math.Min(72, this.Line.Length - 7));
            }

            set
            {
                // The value is padded or cut to 72 characters, so the line stays 79 characters.
                this.ChangeLineByIndex(7, $"{value,-72}".Substring(0, 72), 72);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QNLine"/> class.
        /// </summary>
        public QNLine()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QNLine"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        public QNLine(string line)
            : base(line)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QNLine"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="text">The text.</param>
        public QNLine(string code, string text)
        {
            this.Type = CIFLineType.QN;
            this.NoteCode = code;
            this.NoteText = text;
        }
    }
}
