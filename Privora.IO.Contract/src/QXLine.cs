/*
 * Gives a read-mostly view of a 57-character QX line that links two routes, each set by operator,
 * route number and direction. It also carries operating dates as raw 8-character text, weekday
 * flags at offsets 37 to 43, a location and an association type. Only Location can be written.
 */
using System;

namespace Privora.IO.Contract
{
    [Serializable]
    public class QXLine : BaseLine
    {
        public override int ValidLength { get { return 57; } }
        public override CIFLineTypeFamily TypeFamily { get { return CIFLineTypeFamily.QX; } }
        public string TransactionType { get { return Line.Substring(2, 1); } }
        public string Operator1 { get { return Line.Substring(3, 4).Trim(); } }
        public string RouteNumber1 { get { return Line.Substring(7, 4).Trim(); } }
        /// <summary>
        /// A direction character that names no CIFDirection member falls back to U instead of
        /// throwing.
        /// </summary>
        public CIFDirection RouteDirection1 { get { try { return (CIFDirection)Enum.Parse(typeof(CIFDirection), Line.Substring(11, 1), true); } catch (Exception) { return CIFDirection.U; } } }
        public string Operator2 { get { return Line.Substring(12, 4).Trim(); } }
        public string RouteNumber2 { get { return Line.Substring(16, 4).Trim(); } }
        public CIFDirection RouteDirection2 { get { try { return (CIFDirection)Enum.Parse(typeof(CIFDirection), Line.Substring(20, 1), true); } catch (Exception) { return CIFDirection.U; } } }
        public string FirstDateOfOperation { get { return Line.Substring(21, 8); } }
        public string LastDateOfOperation { get { return Line.Substring(29, 8); } }
        public bool IsOperatesOnMonday { get { return Line.Substring(37, 1) == "1"; } }
        public bool IsOperatesOnTuesday { get { return Line.Substring(38, 1) == "1"; } }
        public bool IsOperatesOnWednesday { get { return Line.Substring(39, 1) == "1"; } }
        public bool IsOperatesOnThursday { get { return Line.Substring(40, 1) == "1"; } }
        public bool IsOperatesOnFriday { get { return Line.Substring(41, 1) == "1"; } }
        public bool IsOperatesOnSaturday { get { return Line.Substring(42, 1) == "1"; } }
        public bool IsOperatesOnSunday { get { return Line.Substring(43, 1) == "1"; } }
        /// <summary>
        /// An overlong location keeps its last 12 characters, so "ABCDEFGHIJKLMN" is stored as
        /// "CDEFGHIJKLMN".
        /// </summary>
        public string Location { get { return Line.Substring(44, 12).Trim(); } set { ChangeLineByIndex(44, String.Format("{0,-12}", value.Length > 12 ? value.Substring(value.Length - 12, 12) : value), 12); } }
        /// <summary>
        /// Unlike the direction fields, this parse has no fallback and throws when the character
        /// names no CIFAssociationType member.
        /// </summary>
        public CIFAssociationType AssociationType { get { return (CIFAssociationType)Enum.Parse(typeof(CIFAssociationType), Line.Substring(56, 1), true); } }

        public QXLine() : base() { }

        public QXLine(String line) : base(line) { }
    }
}
