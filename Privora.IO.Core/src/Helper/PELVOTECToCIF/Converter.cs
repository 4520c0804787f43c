/*
 * Streams a rail CIF file line by line and writes bus-style CIF records to a second file. A BS
 * record is parsed and held. The next BX record supplies its operator and triggers writing the QS
 * line, and the LO, LI and LT records after it become QO, QI and QT lines. When a BS is rejected,
 * the next BX turns on skipping, so that schedule's stop records are dropped until a BX follows an
 * accepted BS. All other record types are ignored.
 */
using Privora.IO.Contract;
using System;
using System.IO;

namespace Privora.IO.Core.Helper.PELVOTECToCIF
{
    /// <summary>
    /// Turns an PELVOTEC rail CIF file into bus-style CIF records, with one QS header followed by its
    /// QO, QI and QT stop lines.
    /// </summary>
    public class Converter
    {
        private readonly string _path;
        private readonly string _writepath;

        public Converter(string path, string writepath)
        {
            _path = path;
            _writepath = writepath;
        }

        public void Convert()
        {
            using (var reader = new StreamReader(_path))
            {
                Convert(reader);
            }
        }

        public void Convert(StreamReader reader)
        {
            QSLine qsd = null;
            // append=false truncates any existing output, and AutoFlush pushes each line out as
            // soon as it is written.
            using (var writer = new StreamWriter(_writepath, false))
            {
                writer.AutoFlush = true;
                // Starts as false, so stop records that come before the first BX are written.
                var ignore = false;
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var obj = new BaseLine(line);
                    switch (obj.PELVOTECType)
                    {
                        case ATOCCIFLineType.BX:
                            var bxoperator = ParseBxOperator(line);
                            // A pending QS exists only if the last BS was accepted. Its operator
                            // is replaced by the BX value before it is written, so the QS line
                            // comes before its stops.
                            if (qsd != null)
                            {
                                qsd.Operator = bxoperator;
                                writer.WriteLine(qsd.Line);
                                qsd = null;
                                ignore = false;
                            }
                            else
                            {
                                ignore = true;
                            }
                            break;
                        case ATOCCIFLineType.BS:
                            // A rejected BS sets qsd to null, which makes the next BX turn on
                            // skipping.
                            qsd = ParseInitialiseFixBs(line);
                            break;
                        case ATOCCIFLineType.LO:
                            if (!ignore)
                            {
                                var qol = ParseInitialiseFixLo(line);
                                writer.WriteLine(qol.Line);
                            }
                            break;
                        case ATOCCIFLineType.LI:
                            if (!ignore)
                            {
                                var qil = ParseInitialiseFixLi(line);
                                // Null means the activity code is outside the accepted list, so
                                // that stop is dropped.
                                if (qil != null)
                                {
                                    writer.WriteLine(qil.Line);
                                }
                            }
                            break;
                        case ATOCCIFLineType.LT:
                            if (!ignore)
                            {
                                QTLine qtl = ParseInitialiseFixLt(line);
                                writer.WriteLine(qtl.Line);
                            }
                            break;
                    }
                }
            }
        }

        private static QTLine ParseInitialiseFixLt(string line)
        {
            // The seven characters from offset 2 are prefixed with 9100, so 'ABCDEFG' becomes
            // '9100ABCDEFG'. Arrival is the four-character time at offset 15, and the platform is
            // the three characters at offset 19.
            var stanox = "9100" + line.Substring(2, 7);
            var arrTime = CIFLine.StringToDateTime(line.Substring(15, 4));
            var pt = line.Substring(19, 3);
            return new QTLine(stanox, arrTime, pt, CIFTimingPointIndicator.T0, CIFFareStageIndicator.F0);
        }

        private static QILine ParseInitialiseFixLi(string line)
        {
            // The two-character activity field at offset 42 is cleaned by ITNHelper and lowercased
            // before it is checked.
            var str = Contract.ITN.ITNHelper.RemoveSpaceAndExtraCharacters(line.Substring(42, 2)).ToLower();
            if (Helper.LiIsValid(str))
            {
                var stanox = "9100" + line.Substring(2, 7);
                var arrTime = CIFLine.StringToDateTime(line.Substring(25, 4));
                var depTime = CIFLine.StringToDateTime(line.Substring(29, 4));
                // For 'd', a midnight departure is replaced by the arrival; for 'u', a midnight
                // arrival is replaced by the departure. For example, 'd' with times parsed as
                // 14:32 arrival and 00:00 departure ends with both at 14:32.
                if (str == "d" && depTime.Hour == 0 && depTime.Minute == 0)
                {
                    depTime = arrTime;
                }

                if (str == "u" && arrTime.Hour == 0 && arrTime.Minute == 0)
                {
                    arrTime = depTime;
                }

                var pt = line.Substring(33, 3);
                // 'd' maps to S, 'u' maps to P, and every other accepted code ('r', 't', 'tb',
                // 'tf') maps to B.
                return new QILine(stanox, arrTime, depTime, str == "d" ? CIFActivity.S : (str == "u" ? CIFActivity.P : CIFActivity.B), pt, CIFTimingPointIndicator.T0, CIFFareStageIndicator.F0);
            }
            return null;
        }

        private static QOLine ParseInitialiseFixLo(string line)
        {
            // Uses the same layout as the LT record: the location from offset 2 prefixed with
            // 9100, the four-character time at offset 15 and the platform at offset 19.
            var stanox = "9100" + line.Substring(2, 7);
            var depTime = CIFLine.StringToDateTime(line.Substring(15, 4));
            var pt = line.Substring(19, 3);
            return new QOLine(stanox, depTime, pt, CIFTimingPointIndicator.T0, CIFFareStageIndicator.F0);
        }

        private static string ParseBxOperator(string line)
        {
            return line.Substring(11, 2);
        }

        private static QSLine ParseInitialiseFixBs(string line)
        {
            // A 'C' at offset 79 rejects the schedule, and so does an operator field at offset 30
            // that is not found in the code list. A null from this method makes Convert skip the
            // schedule's stops.
            if (line.Substring(79, 1).Equals("C"))
            {
                return null;
            }

            var operators = line.Substring(30, 2);
            var operatorsList = "OO OW XX XZ";
            if (!operatorsList.ToUpperInvariant().Contains(operators))
            {
                return null;
            }
            var transactionType = System.Convert.ToChar(line.Substring(2, 1));
            var trainUID = line.Substring(3, 6);
            // Prefixing 20 turns each six-character date into eight characters.
            var startDate = "20" + line.Substring(9, 6);
            var endDate = "20" + line.Substring(15, 6);
            // Each day flag must be numeric: 0 gives false and any other number gives true. A
            // non-numeric character such as a space makes ToInt16 throw FormatException.
            var mondays = System.Convert.ToBoolean(System.Convert.ToInt16(line.Substring(21, 1)));
            var tuesdays = System.Convert.ToBoolean(System.Convert.ToInt16(line.Substring(22, 1)));
            var wednesdays = System.Convert.ToBoolean(System.Convert.ToInt16(line.Substring(23, 1)));
            var thursdays = System.Convert.ToBoolean(System.Convert.ToInt16(line.Substring(24, 1)));
            var fridays = System.Convert.ToBoolean(System.Convert.ToInt16(line.Substring(25, 1)));
            var saturdays = System.Convert.ToBoolean(System.Convert.ToInt16(line.Substring(26, 1)));
            var sundays = System.Convert.ToBoolean(System.Convert.ToInt16(line.Substring(27, 1)));
            var bankholidays = line.Substring(28, 1);
            var powerType = line.Substring(32, 4);
            if (powerType.Equals(""))
            {
                powerType = "UNKN";
            }

            // Padding gives a four-character field, so 'LM' becomes 'LM  '. Two blanks trim to
            // empty and give UNKN instead.
            var trainOperator = line.Substring(36, 2) + "  ";
            if (string.IsNullOrEmpty(trainOperator.Trim()))
            {
                trainOperator = "UNKN";
            }

            // Convert overwrites the Operator property with the BX value before this line is
            // written.
            return new QSLine(transactionType, "", trainUID, startDate, endDate, mondays, tuesdays, wednesdays, thursdays, fridays, saturdays, sundays, " ", Helper.ConvertBankHolidayType(bankholidays), trainOperator, powerType, "TRAIN  ", "        ", CIFDirection.U);
        }
    }

    public static class Helper
    {
        /// <summary>
        /// Only "X" means the service does not run on bank holidays; any other value maps to
        /// Blank (normal running).
        /// </summary>
        public static CIFBankHolidayType ConvertBankHolidayType(string type)
        {
            if (type.Equals("X"))
            {
                return CIFBankHolidayType.X;
            }
            return CIFBankHolidayType.Blank;
        }

        /// <summary>
        /// Lowercases again, so callers may pass either case; only the six listed codes are
        /// accepted.
        /// </summary>
        public static bool LiIsValid(string type)
        {
            return new System.Collections.Generic.List<string> { "d", "r", "t", "tb", "tf", "u" }.Contains(type.ToLower());
        }
    }
}
