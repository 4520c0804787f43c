/*
 * Calendar helpers: find the first or last Monday of a month by walking its days, turn an
 * HHMM-style integer into seconds, and compute Easter Sunday for a year purely arithmetically.
 */
using System;

namespace Privora.IO.Library
{
    public static class DateTimeHelper
    {
        public static DateTime GetLastMondayInMonth(int year, int month)
        {
            int lastDay = DateTime.DaysInMonth(year, month);
            // Walks backward from the month's last day, so the first Monday met is the latest one
            // in the month.
            for (int i = lastDay; i > 0; i--)
            {
                DateTime dt = new DateTime(year, month, i);
                if (dt.DayOfWeek == DayOfWeek.Monday)
                {
                    return dt;
                }
            }
            return new DateTime(2001, 1, 1);
        }

        public static DateTime GetFirstMondayInMonth(int year, int month)
        {
            int lastDay = DateTime.DaysInMonth(year, month);
            for (int i = 1; i <= lastDay; i++)
            {
                DateTime dt = new DateTime(year, month, i);
                if (dt.DayOfWeek == DayOfWeek.Monday)
                {
                    return dt;
                }
            }
            return new DateTime(2001, 1, 1);
        }

        public static int TimeNumberToSecond(int t)
        {
            // Treats t as HHMM: 1430 gives 14*3600 + 30*60 = 52200 seconds.
            return t / 100 * 3600 + t % 100 * 60;
        }

        public static DateTime EasterSunday(int year)
        {
            int day = 0;
            int month = 0;

            int g = year % 19;
            int c = year / 100;
            int h = (c - c / 4 - (8 * c + 13) / 25 + 19 * g + 15) % 30;
            int i = h - (h / 28) * (1 - (h / 28) * (29 / (h + 1)) * ((21 - g) / 11));

            // Day is counted from the start of March, so values above 31 spill into April; e.g. a
            // computed day of 35 becomes month 4, day 4.
            day = i - ((year + (year / 4) + i + 2 - c + (c / 4)) % 7) + 28;
            month = 3;

            if (day > 31)
            {
                month++;
                day -= 31;
            }

            return new DateTime(year, month, day);

        }
    }
}
