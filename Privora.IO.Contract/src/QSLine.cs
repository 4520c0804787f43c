/*
 * Wraps one fixed-width 65-character QS line and exposes its fields as typed properties. Each
 * getter slices Line at a fixed offset, and each setter writes back at the same offset and width
 * through ChangeLineByIndex. Nothing is cached, so every read parses the current text and a
 * setter's change is seen at once. Helpers merge bank-holiday codes, set or clear the seven
 * weekday flags, compare the date and weekday blocks of two lines, and map raw direction codes to
 * CIFDirection.
 */
using System;

namespace Privora.IO.Contract
{
    [Serializable]
    public class QSLine : BaseLine
    {
        public override int ValidLength { get { return 65; } }
        public override CIFLineTypeFamily TypeFamily { get { return CIFLineTypeFamily.QS; } }
        public char TransactionType { get { return Line.Substring(2, 1).ToCharArray()[0]; } set { ChangeLineByIndex(2, value); } }
        /// <summary>
        /// Text setters pad to the field width and cut overlong input to its first characters, so
        /// "ABCDE" is stored as "ABCD"; the getter trims the padding off again.
        /// </summary>
        public string Operator { get { return Line.Substring(3, 4).Trim(); } set { ChangeLineByIndex(3, String.Format("{0,-4}", value.Length > 4 ? value.Substring(0, 4) : value), 4); } }
        /// <summary>
        /// Unlike the other text fields, an overlong identifier keeps its last six characters, so
        /// "ABC1234567" is stored as "234567".
        /// </summary>
        public string JourneyIdentifier { get { return Line.Substring(7, 6).Trim(); } set { ChangeLineByIndex(7, String.Format("{0,-6}", value.Length > 6 ? value.Substring(value.Length - 6, 6) : value), 6); } }
        public DateTime StartDateOfOperation { get { return CIFLine.StringToDateTime(Line.Substring(13, 8)); } set { ChangeLineByIndex(13, CIFLine.DateTimeToString(value, false), 8); } }
        public DateTime EndDateOfOperation
        {
            get
            {
                try
                {
                    string endDate = Line.Substring(21, 8);
                    // A blank end field means open-ended and reads as 31 Dec 2099. Any exception
                    // while slicing or parsing gives the same date, so this getter does not throw.
                    return String.IsNullOrEmpty(endDate.Trim()) ? new DateTime(2099, 12, 31) : CIFLine.StringToDateTime(endDate);
                }
                catch
                {
                    return new DateTime(2099, 12, 31);
                }
            }
            set { ChangeLineByIndex(21, CIFLine.DateTimeToString(value, false), 8); }
        }
        /// <summary>
        /// The weekday flags run from offset 29 (Monday) to 35 (Sunday). Only '1' reads as true,
        /// and setters write '1' or '0'.
        /// </summary>
        public bool IsOperatesOnMonday { get { return Line.Substring(29, 1) == "1"; } set { ChangeLineByIndex(29, value ? '1' : '0'); } }
        public bool IsOperatesOnTuesday { get { return Line.Substring(30, 1) == "1"; } set { ChangeLineByIndex(30, value ? '1' : '0'); } }
        public bool IsOperatesOnWednesday { get { return Line.Substring(31, 1) == "1"; } set { ChangeLineByIndex(31, value ? '1' : '0'); } }
        public bool IsOperatesOnThursday { get { return Line.Substring(32, 1) == "1"; } set { ChangeLineByIndex(32, value ? '1' : '0'); } }
        public bool IsOperatesOnFriday { get { return Line.Substring(33, 1) == "1"; } set { ChangeLineByIndex(33, value ? '1' : '0'); } }
        public bool IsOperatesOnSaturday { get { return Line.Substring(34, 1) == "1"; } set { ChangeLineByIndex(34, value ? '1' : '0'); } }
        public bool IsOperatesOnSunday { get { return Line.Substring(35, 1) == "1"; } set { ChangeLineByIndex(35, value ? '1' : '0'); } }
        public string SchoolTermTime { get { return Line.Substring(36, 1); } }
        public CIFBankHolidayType BankHoliday
        {
            get
            {
                // A space maps to Blank. Any other character is parsed case-insensitively as a
                // CIFBankHolidayType name, and Enum.Parse throws if no member has that name.
                if (Line.Substring(37, 1) != " ")
                    return (CIFBankHolidayType)Enum.Parse(typeof(CIFBankHolidayType), Line.Substring(37, 1), true);
                return CIFBankHolidayType.Blank;
            }
            // Writes the first letter of the enum name, and a space for Blank, so the getter reads
            // back the same value only for members with one-letter names.
            set { ChangeLineByIndex(37, value == CIFBankHolidayType.Blank ? ' ' : value.ToString()[0]); }
        }
        public string RouteNumberId { get { return Line.Substring(38, 4).Trim(); } set { ChangeLineByIndex(38, String.Format("{0,-4}", value.Length > 4 ? value.Substring(0, 4) : value), 4); } }
        /// <summary>
        /// RunningBoard and RegistrationNumber are right-aligned, so "12" becomes four spaces and
        /// then "12". This getter does not trim, so it returns the padded text.
        /// </summary>
        public string RunningBoard { get { return Line.Substring(42, 6); } set { ChangeLineByIndex(42, String.Format("{0,6}", value.Length > 6 ? value.Substring(0, 6) : value), 6); } }
        public string VehicleType { get { return Line.Substring(48, 8).Trim(); } set { ChangeLineByIndex(48, String.Format("{0,-8}", value.Length > 8 ? value.Substring(0, 8) : value), 8); } }
        public string RegistrationNumber { get { return Line.Substring(56, 8).Trim(); } set { ChangeLineByIndex(56, String.Format("{0,8}", value.Length > 8 ? value.Substring(0, 8) : value), 8); } }
        public CIFDirection RouteDirection { get { return DirectionMapper(Line.Substring(64, 1)); } set { ChangeLineByIndex(64, value.ToString()[0]); } }
        /// <summary>
        /// True when any of the seven weekday characters is non-blank, so "0000000" counts as
        /// assigned but seven spaces do not.
        /// </summary>
        public bool IsWorkingDaysAssigned { get { return !String.IsNullOrEmpty(Line.Substring(29, 7).Trim()); } }

        public QSLine() : base() { }

        public QSLine(String line) : base(line)
        {
            // Reading each date and writing it back rewrites both fields in DateTimeToString's
            // form, and a blank end date becomes the 2099 default, so the raw-text comparison in
            // CanMergeOperationDaysAndWeekDays sees one consistent form.
            StartDateOfOperation = StartDateOfOperation;
            EndDateOfOperation = EndDateOfOperation;
        }

        /// <summary>
        /// Dates arrive as text and go straight through CIFLine.StringToDateTime, so the blank-end
        /// default of the EndDateOfOperation getter is not applied here. RouteDirection defaults to
        /// U.
        /// </summary>
        public QSLine(char transactionType, string opr, string journeyIdentifier, string startDateOfOperation, string endDateOfOperation,
            bool isOperatesOnMonday, bool isOperatesOnTuesday, bool isOperatesOnWednesday, bool isOperatesOnThursday, bool isOperatesOnFriday,
            bool isOperatesOnSaturday, bool isOperatesOnSunday, string schoolTermTime, CIFBankHolidayType bankHoliday, string routeNumberId,
            string runningBoard, string vehicleType, string registrationNumber, CIFDirection routeDirection = CIFDirection.U)
        {
            TransactionType = transactionType;
            Operator = opr;
            JourneyIdentifier = journeyIdentifier;
            StartDateOfOperation = CIFLine.StringToDateTime(startDateOfOperation);
            EndDateOfOperation = CIFLine.StringToDateTime(endDateOfOperation);
            Type = CIFLineType.QS;
            IsOperatesOnMonday = isOperatesOnMonday;
            IsOperatesOnTuesday = isOperatesOnTuesday;
            IsOperatesOnWednesday = isOperatesOnWednesday;
            IsOperatesOnThursday = isOperatesOnThursday;
            IsOperatesOnFriday = isOperatesOnFriday;
            IsOperatesOnSaturday = isOperatesOnSaturday;
            IsOperatesOnSunday = isOperatesOnSunday;
            BankHoliday = bankHoliday;
            RouteNumberId = routeNumberId;
            RunningBoard = runningBoard;
            VehicleType = vehicleType;
            RegistrationNumber = registrationNumber;
            RouteDirection = routeDirection;
        }

        /// <summary>
        /// Folds another record's bank-holiday code into this one. A current X or Blank takes the
        /// other code outright, a current B takes it only when it equals the enum's default (zero)
        /// value, and any other code stays. For example, Blank merged with B gives B.
        /// </summary>
        public void MergeBankHoldays(CIFBankHolidayType secBankHolidayType)
        {
            switch (BankHoliday)
            {
                case CIFBankHolidayType.X:
                case CIFBankHolidayType.Blank:
                    BankHoliday = secBankHolidayType;
                    break;
                case CIFBankHolidayType.B:
                    if (secBankHolidayType == default(CIFBankHolidayType))
                        BankHoliday = secBankHolidayType;
                    break;
            }
        }

        /// <summary>
        /// Only turns the given day on and never clears the others. Call ResetWorkingDays first to
        /// build a fresh set: reset, then Monday and Friday, leaves "1000100".
        /// </summary>
        public void SetWorkingDays(DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case DayOfWeek.Sunday: IsOperatesOnSunday = true; break;
                case DayOfWeek.Monday: IsOperatesOnMonday = true; break;
                case DayOfWeek.Tuesday: IsOperatesOnTuesday = true; break;
                case DayOfWeek.Wednesday: IsOperatesOnWednesday = true; break;
                case DayOfWeek.Thursday: IsOperatesOnThursday = true; break;
                case DayOfWeek.Friday: IsOperatesOnFriday = true; break;
                case DayOfWeek.Saturday: IsOperatesOnSaturday = true; break;
            }
        }

        public bool CanMergeOperationDaysAndWeekDays(QSLine secondQSGroup)
        {
            // True when the two lines share the 16-character date block (offsets 13 to 28) or the
            // seven weekday characters (29 to 35). The comparison is on raw text, so equal dates
            // written in different forms do not match.
            return Line.Substring(13, 16) == secondQSGroup.Line.Substring(13, 16) || Line.Substring(29, 7) == secondQSGroup.Line.Substring(29, 7);
        }

        public void ResetWorkingDays()
        {
            IsOperatesOnSunday = false;
            IsOperatesOnMonday = false;
            IsOperatesOnTuesday = false;
            IsOperatesOnWednesday = false;
            IsOperatesOnThursday = false;
            IsOperatesOnFriday = false;
            IsOperatesOnSaturday = false;
        }

        /// <summary>
        /// Parses both date fields without the blank-end default that EndDateOfOperation applies,
        /// and reports any exception as false.
        /// </summary>
        public bool HasRightDateFormat()
        {
            try
            {
                CIFLine.StringToDateTime(Line.Substring(13, 8));
                CIFLine.StringToDateTime(Line.Substring(21, 8));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A non-numeric code that names a CIFDirection member, in any case, is returned as that
        /// member. Digits and unknown text go to the table: "4" gives I, "2" gives C, "7" gives A.
        /// </summary>
        public static CIFDirection DirectionMapper(string direction)
        {
            try
            {
                // Numeric codes go to the table below rather than being parsed as raw enum values.
                if (int.TryParse(direction, out _))
                    throw new FormatException();
                return (CIFDirection)Enum.Parse(typeof(CIFDirection), direction, true);
            }
            catch
            {
                // A blank code also lands here, because Enum.Parse rejects whitespace-only
                // strings, and it ends up as U.
                switch (direction)
                {
                    case "1":
                    case "3":
                    case "4":
                    case "I":
                        return CIFDirection.I;
                    case "0":
                    case "5":
                    case "6":
                    case "8":
                    case "O":
                        return CIFDirection.O;
                    case "2":
                        return CIFDirection.C;
                    case "7":
                        return CIFDirection.A;
                    default:
                        return CIFDirection.U;
                }
            }
        }
    }
}
