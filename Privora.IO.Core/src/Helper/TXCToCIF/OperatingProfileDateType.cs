/*
 * Holds flags marking a date as a special operation day, Boxing Day, New Year's Day or Christmas
 * Day.
 */
namespace Privora.IO.Core.Helper.TXCToCIF
{
    internal class OperatingProfileDateType
    {
        public bool IsSpecialOperationDay { get; set; }

        public bool IsBoxingDay { get; set; }

        public bool IsNewYearDay { get; set; }

        public bool IsChristmasDay { get; set; }
    }
}
