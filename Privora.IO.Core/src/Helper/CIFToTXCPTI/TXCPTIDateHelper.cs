/*
 * Gives the PTI timestamp string for the current local date, with the time always written as
 * midnight.
 */
using System;

namespace Privora.IO.Core.Helper.CIFToTXCPTI
{
    public static class TXCPTIDateHelper
    {
        public static string GetPTIDateFormatForCurrentDateTime()
        {
            return DateTime.Now.ToString("yyyy-MM-ddT00:00:00");
        }
    }
}
