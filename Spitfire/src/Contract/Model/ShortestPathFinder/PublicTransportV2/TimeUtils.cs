/*
 * Does arithmetic on clock times encoded as HHmm floats, where the hundreds are hours and the
 * remainder is minutes, possibly fractional. Each method splits the value with GetHoursMinutes,
 * works in hours and minutes, then encodes the result again as hours * 100 + minutes.
 */
using System;

namespace Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2
{
    public static class TimeUtils
    {
        public static float AddMinutes(float time, float addedMinutes)
        {
            var (hours, minutes) = GetHoursMinutes(time);
            var timeSum = minutes + addedMinutes;
            // Carries whole hours: 1345 plus 30 gives 75 minutes, so 14 hours and 15 minutes,
            // which is 1415; results past 2400 are capped at 2400.
            if (timeSum >= 60)
            {
                var hoursToAdd = (int) (timeSum / 60);
                hours += hoursToAdd;
                minutes = timeSum % 60;
            }
            else
            {
                minutes += addedMinutes;
            }

            var t = hours * 100 + minutes;

            if (t > 2400)
            {
                return 2400;
            }

            return t;
        }

        public static float SubtractMinutes(float time, float subtractedMinutes)
        {
            var (hours, minutes) = GetHoursMinutes(time);

            if (subtractedMinutes >= 60)
            {
                var hoursToSubtract = (int) (subtractedMinutes / 60);
                hours -= hoursToSubtract;
                subtractedMinutes %= 60;
            }

            // Borrows an hour: 1010 minus 15 gives 955, while 1015 minus 15 gives 60 minutes,
            // which the next check turns into 1000.
            if (minutes <= subtractedMinutes)
            {
                hours--;
                minutes = 60f - (subtractedMinutes - minutes);

                if (Math.Abs(minutes - 60) == 0)
                {
                    minutes = 0;
                    hours++;
                }
            }
            else
            {
                minutes -= subtractedMinutes;
            }

            var timeDifference = hours * 100 + minutes;
            // Results before midnight are clamped to 0.
            if (timeDifference < 0)
            {
                return 0;
            }

            return timeDifference;
        }

        public static float AbsDifferenceInMinutes(float time1, float time2)
        {
            return Math.Abs(DifferenceInMinutes(time1, time2));
        }
        public static float DifferenceInMinutes(float time1, float time2)
        {
            var (hours1, minutes1) = GetHoursMinutes(time1);
            var (hours2, minutes2) = GetHoursMinutes(time2);
            // Signed, time1 minus time2: 1015 and 945 give 615 minus 585, which is 30.
            return hours1 * 60 + minutes1 - (hours2 * 60 + minutes2);
        }

        public static short Round(float time)
        {
            var (hours, minutes) = GetHoursMinutes(time);
            // Math.Round rounds halves to even by default; 1459.6 rounds to 60 minutes and becomes
            // 1500.
            var roundedMinutes = Math.Round(minutes);
            if (Math.Abs(roundedMinutes - 60) < double.Epsilon)
            {
                hours++;
                roundedMinutes = 0;
            }

            return (short)(hours * 100 + roundedMinutes);
        }

        private static (int hours, float minutes) GetHoursMinutes(float time)
        {
            // 1345.5 splits into 13 hours and 45.5 minutes.
            var hours = (int) (time / 100);
            var minutes = time - (hours * 100);
            return (hours, minutes);
        }
    }
}
