/*
 * Converts an ISO 8601 style duration string such as PT2H30M into minutes by scanning it one
 * character at a time.
 */
using System.Text.RegularExpressions;

namespace Privora.IO.Library
{
    public static class ParsRunTime
    {
        public static double ToMinutes(this string runTime)
        {
            float dblRuntime = 0;
            int conuter = 0;

            // Starts at index 2 to skip the two leading characters; PT2H30M accumulates 2, adds
            // 120 at H, then accumulates 30 and adds it at M, giving 150.
            for (int i = 2; i < runTime.Length; i++)//PT2H30M
            {
                char singleChar = runTime[i];

                switch (singleChar)
                {
                    case 'M':
                        dblRuntime += conuter;
                        conuter = 0;
                        break;
                    case 'H':
                        dblRuntime += conuter * 60;
                        conuter = 0;
                        break;
                    case 'S':
                        dblRuntime += conuter / 60f;
                        break;
                    default:
                        if (Regex.IsMatch(singleChar.ToString(), @"[0-9]"))
                        {
                            // Subtracting 48, the character code of '0', gives the digit's value,
                            // which is appended to the running number.
                            conuter = ((int)singleChar - 48) + (conuter * 10);
                        }

                        break;
                }
            }

            return dblRuntime;
        }
    }
}
