/*
 * Converts between CIF date text and DateTime: four characters are read as an HHmm time, and a
 * year of 9999 is treated as an open end.
 */
using System;

namespace Privora.IO.Contract
{
    public static class CIFLine
    {
        public static DateTime StringToDateTime(string s)
        {
            try
            {
                // For example, "2530" gives hour 25 % 24 = 1, minute 30, on a 9999-12-31 date.
                if (s.Length == 4)
                {
                    //must be a time, set the date to an invalid date, we shouldnt be usng a time anyway
                    return new DateTime(9999, 12, 31, (Convert.ToInt16(s.Substring(0, 2)) % 24), Convert.ToInt16(s.Substring(2, 2)), 0);
                }
                else if (s.Substring(0, 4) == "9999")
                {
                    // Any text starting with 9999 maps here, whatever its month and day.
                    return DateTime.MaxValue;
                }
                else
                {
                    // The yyyyMMdd digits are rearranged to yyyy-MM-dd before Convert.ToDateTime
                    // parses them under the current culture.
                    return Convert.ToDateTime(s.Substring(0, 4) + "-" + s.Substring(4, 2) + "-" + s.Substring(6, 2));
                }
            }
            catch (Exception ex)
            {
                // Unwraps to the innermost exception and rethrows a plain Exception with the input
                // appended in brackets, so the original exception type is not kept.
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                throw new Exception($"{ex.Message}[{s}]");
            }
        }
        public static string DateTimeToString(DateTime d, bool timeOnly = false)
        {
            try
            {
                // A year of 9999 is written as 99991231 to match the open end on reading; the ,8
                // and ,4 alignments left-pad shorter results with spaces.
                return timeOnly ?
                      $"{d.ToString("HHmm").Replace(":", string.Empty),4}"
                    : d.Year == 9999 ?
                        "99991231" :
                        $"{d.ToString("yyyyMMdd").Replace("-", string.Empty).Replace("/", string.Empty).Replace(":", string.Empty),8}";
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                throw new Exception($"{ex.Message}[{d.ToString()}]");
            }
        }
    }
}
