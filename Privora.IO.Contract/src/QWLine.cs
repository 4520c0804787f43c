/*
 * Holds a QW line as raw text and adds no field accessors.
 */
using System;

namespace Privora.IO.Contract
{
    [Serializable]
    public class QWLine : BaseLine
    {
        public QWLine() : base() { }

        public QWLine(String line) : base(line) { }
    }
}
