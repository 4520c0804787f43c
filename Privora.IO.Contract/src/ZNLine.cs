/*
 * Defines ZNLine, a QNLine subtype whose parameterless constructor tags it as ZN. Also defines
 * NxZnLine, which reads a 225-character layout holding a physical id, a 50-character name and a
 * 160-character description, and reports the QL family.
 */
using System;

namespace Privora.IO.Contract
{
    [Serializable]
    public class ZNLine : QNLine
    {
        public ZNLine() : base()
        {
            this.Type = CIFLineType.ZN;
        }

        public ZNLine(String line) : base(line) { }
    }

    [Serializable]
    public class NxZnLine : ZNLine
    {
        public override int ValidLength { get { return 225; } }
        public override CIFLineTypeFamily TypeFamily { get { return CIFLineTypeFamily.QL; } }
        public string TransactionType { get { return Line.Substring(2, 1).Trim(); } set { ChangeLineByIndex(2, value, 1); } }
        public string PhysicalId { get { return Line.Substring(3, 12).Trim(); } set { ChangeLineByIndex(3, String.Format("{0,-12}", value.Length > 12 ? value.Substring(0, 12) : value), 12); } }
        public string Name { get { return Line.Substring(15, 50).Trim(); } set { ChangeLineByIndex(15, String.Format("{0,-50}", value.Length > 50 ? value.Substring(0, 50) : value), 50); }
        }
        public string Description { get { return Line.Substring(65, 160).Trim(); } set { ChangeLineByIndex(65, String.Format("{0,-160}", value.Length > 160 ? value.Substring(0, 160) : value), 160); } }

        public NxZnLine() : base() { }

        /// <summary>
        /// Sets Type to ZN, because the ZNLine string constructor only passes the text on to
        /// QNLine, and assigns Line again after the base constructor has run.
        /// </summary>
        public NxZnLine(String line) : base(line)
        {
            this.Type = CIFLineType.ZN;
            this.Line = line;
        }

        /// <summary>
        /// Copies the type and raw text of any BaseLine, so the result keeps the source's Type even
        /// when it isn't ZN.
        /// </summary>
        public NxZnLine(BaseLine line)
        {
            this.Type = line.Type;
            this.Line = line.Line;
        }
    }
}
