namespace Privora.IO.Contract
{
    using System;

    /// <summary>
    /// This class describes the CIF QJ record.
    /// </summary>
    [Serializable]
    public class QJLine : BaseLine
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QJLine"/> class.
        /// </summary>
        public QJLine()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QJLine"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        public QJLine(string line)
            : base(line)
        {
        }
    }
}
