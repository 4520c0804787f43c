/*
 * Converts an HHMM integer to seconds, for example 1345 becomes 13·3600 + 45·60 = 48600.
 */
namespace Privora.IO.Contract.CIF.Lite
{
    public static class TimeHelper
    {
        public static int TimeNumberToSecond(int t)
        {
            return t / 100 * 3600 + t % 100 * 60;
        }
    }
}
