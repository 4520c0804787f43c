/*
 * Exposes a 59-character QY line that pairs two journeys, each set by an operator and a journey
 * identifier. It also carries operating dates as raw text, weekday flags at offsets 39 to 45, a
 * location and an association type. The operators, the identifiers and the location can be
 * written; the other fields are read-only.
 */
using System;

namespace Privora.IO.Contract
{
    [Serializable]
    public class QYLine : BaseLine
    {
        public override int ValidLength { get { return 59; } }
        public override CIFLineTypeFamily TypeFamily { get { return CIFLineTypeFamily.QY; } }
        public string TransactionType { get { return Line.Substring(2, 1); } } 
        public string Operator1 { get { return Line.Substring(3, 4).Trim(); } set { ChangeLineByIndex(3, String.Format("{0,-4}", value.Length > 4 ? value.Substring(0, 4) : value), 4); } }
        /// <summary>
        /// An overlong journey identifier keeps its first six characters here, so "ABC1234567"
        /// becomes "ABC123".
        /// </summary>
        public string JourneyIdentifier1 { get { return Line.Substring(7, 6).Trim(); } set { ChangeLineByIndex(7, String.Format("{0,-6}", value.Length > 6 ? value.Substring(0, 6) : value), 6); } }
        public string Operator2 { get { return Line.Substring(13, 4).Trim(); } set { ChangeLineByIndex(13, String.Format("{0,-4}", value.Length > 4 ? value.Substring(0, 4) : value), 4); } }
        public string JourneyIdentifier2 { get { return Line.Substring(17, 6).Trim(); } set { ChangeLineByIndex(17, String.Format("{0,-6}", value.Length > 6 ? value.Substring(0, 6) : value), 6); } }
        public string FirstDateOfOperation { get { return Line.Substring(23, 8); } }
        public string LastDateOfOperation { get { return Line.Substring(31, 8); } }
        public bool IsOperatesOnMonday { get { return Line.Substring(39, 1) == "1"; } }
        public bool IsOperatesOnTuesday { get { return Line.Substring(40, 1) == "1"; } }
        public bool IsOperatesOnWednesday { get { return Line.Substring(41, 1) == "1"; } }
        public bool IsOperatesOnThursday { get { return Line.Substring(42, 1) == "1"; } }
        public bool IsOperatesOnFriday { get { return Line.Substring(43, 1) == "1"; } }
        public bool IsOperatesOnSaturday { get { return Line.Substring(44, 1) == "1"; } }
        public bool IsOperatesOnSunday { get { return Line.Substring(45, 1) == "1"; } }
        /// <summary>
        /// An overlong location keeps its last 12 characters, the same rule as QX lines.
        /// </summary>
        public string Location { get { return Line.Substring(46, 12).Trim(); } set { ChangeLineByIndex(46, String.Format("{0,-12}", value.Length > 12 ? value.Substring(value.Length - 12, 12) : value), 12); } }
        /// <summary>
        /// Throws when the character at offset 58 names no CIFAssociationType member, since there
        /// is no fallback value.
        /// </summary>
        public CIFAssociationType AssociationType { get { return (CIFAssociationType)Enum.Parse(typeof(CIFAssociationType), Line.Substring(58, 1), true); } }

        public QYLine() : base() { }

        public QYLine(String line) : base(line) { }
    }
}
