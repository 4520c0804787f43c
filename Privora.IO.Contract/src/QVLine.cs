/*
 * Wraps a QV line that holds a transaction type, an 8-character short type and a 24-character long
 * type. Reads are trimmed, and writes are padded and cut to the field width.
 */
using System;
using System.Linq;

namespace Privora.IO.Contract
{
    [Serializable]
    public class QVLine : BaseLine
    {
        public override int ValidLength { get { return 35; } }
        public override CIFLineTypeFamily TypeFamily { get { return CIFLineTypeFamily.QV; } }
        public string TransactionType { get { return Line.Substring(2, 1).Trim(); } set { ChangeLineByIndex(2, value, 1); } }
        /// <summary>
        /// Math.Min lets a short line still be read: with 20 characters, LongType takes the 9 that
        /// follow offset 11. A line that ends before a field's start offset still throws.
        /// </summary>
        public string ShortType { get { return Line.Substring(3, Math.Min(8, Line.Length - 3)).Trim(); } set { ChangeLineByIndex(3, String.Format("{0,-8}", value.Length > 8 ? value.Substring(0, 8) : value), 8); } }
        public string LongType { get { return Line.Substring(11, Math.Min(24, Line.Length - 11)).Trim(); } set { ChangeLineByIndex(11, String.Format("{0,-24}", value.Length > 24 ? value.Substring(0, 24) : value), 24); } }

        public QVLine() : base() { }

        public QVLine(String line) : base(line) { }

        public QVLine(string transactionType, string shortType, string longType) {
            Type = CIFLineType.QV;
            TransactionType = transactionType;
            ShortType = shortType;
            LongType = longType;
        }
    }
}
