/*
 * Fixed-column extractors and helpers for reading CIF text lines, written as string extension
 * methods. Each extractor takes a Substring at a hard-coded offset, so a line shorter than the
 * columns it reads throws ArgumentOutOfRangeException unless the method guards the length. Numeric
 * extractors return -1 when parsing fails. Date extractors fall back to the indefinite bounds
 * declared at the top. StructureChecker relies on these -1 values to reject lines before the
 * importer reads them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Privora.IO.Contract.CIF.Lite
{
    public static class Extension
    {
        /// <summary>
        /// Lower clamp and default start for QS dates. IndefiniteMaximumDate is the upper clamp and
        /// default end. SpecificMaximumDate only supplies the calendar part for four-character time
        /// strings.
        /// </summary>
        private static readonly DateTime IndefiniteMinimumDate = new DateTime(2001, 1, 1);
        private static readonly DateTime IndefiniteMaximumDate = new DateTime(2099, 1, 1);
        private static readonly DateTime SpecificMaximumDate = new DateTime(9999, 12, 31);
        /// <summary>
        /// Divides both speeds by 3.6 in place and returns the same object, for example 36 km/h
        /// becomes 10 m/s. Calling it twice on one instance divides twice.
        /// </summary>
        public static RoadSpeed ConvertSpeedsFromKmHtoMs(this RoadSpeed feature)
        {
            feature.Speed /= 3.6;
            feature.ReverseSpeed /= 3.6;
            return feature;
        }

        public static string FileHeaderVersionMajor(this string s)
        {
            return s.Substring(8, 2);
        }

        public static string FileHeaderVersionMinor(this string s)
        {
            return s.Substring(10, 2);
        }

        /// <summary>
        /// Takes up to 48 characters from column 15. A 40-character line yields the remaining 25,
        /// but lines shorter than 15 throw.
        /// </summary>
        public static string QLStopName(this string s)
        {
            return s.Substring(15, Math.Min(48, s.Length - 15));
        }

        public static string QLStopLocation(this string s)
        {
            return s.Substring(3, 12).Trim();
        }

        /// <summary>
        /// Returns an empty string for lines under 79 characters rather than reading a partial town
        /// field.
        /// </summary>
        public static string QBStopTown(this string s)
        {
            if (s.Length < 79)
                return string.Empty;
            return s.Substring(55, 24);
        }

        /// <summary>
        /// Parses columns 15–22 as an invariant-culture number, allowing exponent and thousands
        /// separators, and returns -1 when they don't parse.
        /// </summary>
        public static double QBStopXcoord(this string s)
        {
            double.TryParse(s.Substring(15, 8), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var ret);
            if (!double.TryParse(s.Substring(15, 8), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ret))
                return -1;
            return ret;
        }

        public static double QBStopYcoord(this string s)
        {
            double ret;
            // The read length shrinks to whatever remains after column 23, capped at 8, so short
            // QB lines still yield a value.
            int takelength = Math.Min(8, s.Length - 23);
            double.TryParse(s.Substring(23, takelength), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ret);
            if (!double.TryParse(s.Substring(23, takelength), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ret))
                return -1;
            return ret;
        }
        #region QS related

        public static string QSStopLocation(this string s)
        {
            return s.Substring(2, 12).Trim();
        }

        public static string QSServiceOperatorId(this string s)
        {
            return s.Substring(3, 4);
        }

        public static string QSServiceNumber(this string s)
        {
            return s.Substring(38, 4);
        }

        public static string QSCode(this string s)
        {
            return s.Substring(7, 6);
        }

        public static string QSMonday(this string s)
        {
            return s.Substring(29, 1);
        }

        public static string QSTuesday(this string s)
        {
            return s.Substring(30, 1);
        }

        public static string QSWednesday(this string s)
        {
            return s.Substring(31, 1);
        }
        
        public static string QSThursday(this string s)
        {
            return s.Substring(32, 1);
        }

        public static string QSFriday(this string s)
        {
            return s.Substring(33, 1);
        }

        public static string QSSaturday(this string s)
        {
            return s.Substring(34, 1);
        }
        
        public static string QSSunday(this string s)
        {
            return s.Substring(35, 1);
        }

        public static string QSBankHoliday(this string s)
        {
            return s.Substring(37, 1);
        }

        public static string QSDirectionName(this string s)
        {
            return s.Substring(64, 1);
        }

        /// <summary>
        /// The trimmed columns 48–55 are looked up in the supplied map. Codes missing from it map
        /// to VehicleType.None. A null map throws.
        /// </summary>
        public static VehicleType QSServiceVehicleType(this string s, Dictionary<string, VehicleType> typeMap)
        {
            var type = s.Substring(48, 8).Trim();
            if (!typeMap.ContainsKey(type))
            {
                return VehicleType.None;
            }
            return typeMap[type];
        }

        /// <summary>
        /// A blank or unparsable start field yields IndefiniteMinimumDate.
        /// </summary>
        public static DateTime QSStartDate(this string s)
        {
            var startString = s.Substring(13, 8).Trim();
            if (string.IsNullOrEmpty(startString))
            {
                return IndefiniteMinimumDate;
            }
            var start = StringToDateTime(startString);
            if (start == null)
            {
                return IndefiniteMinimumDate;
            }
            return start.Value;
        }

        /// <summary>
        /// A blank or unparsable end field yields IndefiniteMaximumDate.
        /// </summary>
        public static DateTime QSEndDate(this string s)
        {
            var endString = s.Substring(21, 8).Trim();
            if (string.IsNullOrEmpty(endString))
            {
                return IndefiniteMaximumDate;
            }
            var end = StringToDateTime(endString);
            if (end == null)
            {
                return IndefiniteMaximumDate;
            }
            return end.Value;
        }
        #endregion

        #region QO related
        /// <summary>
        /// Reads columns 14–17 as an integer time such as 0930, returning -1 when they don't parse.
        /// QT departure and QI arrival reuse these same columns.
        /// </summary>
        public static int QOArrivalTime(this string s)
        {
            if (!int.TryParse(s.Substring(14, 4), out var ret))
                return -1;
            return ret;
        }
        #endregion

        #region QT related
        public static int QTDepartureTime(this string s)
        {
            return QOArrivalTime(s);
        }
        #endregion

        #region QI related
        public static int QIArrivalTime(this string s)
        {
            return QOArrivalTime(s);
        }

        /// <summary>
        /// QI departure sits in columns 18–21, directly after the arrival time.
        /// </summary>
        public static int QIDepartureTime(this string s)
        {
            if (!int.TryParse(s.Substring(18, 4), out var ret))
                return -1;
            return ret;
        }
        /// <summary>
        /// Uses ordinal string equality, so matching is case-sensitive.
        /// </summary>
        public static bool IsIn(this string s, List<string> list)
        {
            return list.Any(l => l == s);
        }

        /// <summary>
        /// QS, QO, QI and QT records form one group, and QL and QB form the other.
        /// </summary>
        public static bool IsInQSFamily(this string s)
        {
            return (RecordIdentity(s).IsIn(new List<string> { "QS", "QO", "QI", "QT"}));
        }

        public static bool IsInQLFamily(this string s)
        {
             return RecordIdentity(s).IsIn(new List<string>() { "QL", "QB" });
        }
        #endregion

        public static string RecordIdentity(this string s)
        {
            return s.Substring(0, 2);
        }

        /// <summary>
        /// Four characters are read as HHMM with the hour taken mod 24, placed on
        /// SpecificMaximumDate. For example "2530" becomes 01:30, and the clamp below then lowers
        /// that date to IndefiniteMaximumDate. Otherwise a leading "9999" means indefinite, and any
        /// other value is read as yyyyMMdd. The result is clamped between the two indefinite
        /// bounds, and any conversion failure, such as minute 75, returns null.
        /// </summary>
        private static DateTime? StringToDateTime(string s)
        {
            try
            {
                var ret = s.Length == 4
                    ? new DateTime(
                            SpecificMaximumDate.Year,
                            SpecificMaximumDate.Month,
                            SpecificMaximumDate.Day,
                            Convert.ToInt16(Convert.ToInt16(s.Substring(0, 2)) % 24),
                            Convert.ToInt16(s.Substring(2, 2)),
                            0)
                    : s.Substring(0, 4) == "9999" ? IndefiniteMaximumDate : Convert.ToDateTime(s.Substring(0, 4) + "-" + s.Substring(4, 2) + "-" + s.Substring(6, 2));
                ret = ret < IndefiniteMinimumDate ? IndefiniteMinimumDate : ret;
                ret = ret > IndefiniteMaximumDate ? IndefiniteMaximumDate : ret;
                return ret;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a new string with one character replaced, since strings are immutable. An index
        /// outside the string throws IndexOutOfRangeException.
        /// </summary>
        public static string ReplaceAtChars(this string source, int index, char replacement)
        {
            var chars = source.ToCharArray();
            chars[index] = replacement;
            return new string(chars);
        }
    }
}
