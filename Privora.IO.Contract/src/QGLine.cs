namespace Privora.IO.Contract
{
    using System;

    /// <summary>
    /// This class describes the CIF QG record.
    /// </summary>
    [Serializable]
    public class QGLine : BaseLine
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QGLine"/> class.
        /// </summary>
        public QGLine()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QGLine"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        public QGLine(string line)
            : base(line)
        {
        }
    }
}
