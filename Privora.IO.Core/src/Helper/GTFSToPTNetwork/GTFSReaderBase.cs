/*
 * Shared base for readers working over one GTFSReaderData; it holds that data's feed and converts
 * between hhmm integer times and TimeSpan.
 */
using GTFS;
using GTFS.Entities;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    public abstract class GTFSReaderBase
    {

        protected GTFSReaderBase(GTFSReaderData gtfsReaderData)
        {
            GTFSReaderData = gtfsReaderData;
            GtfsFeed = gtfsReaderData.GTFSFeed;
        }

        internal GTFSReaderData GTFSReaderData { get; set; }
        internal GTFSFeed GtfsFeed { get; }

        /// <summary>
        /// Splits an hhmm integer: 1435 gives 14 hours and 35 minutes. Hours are not wrapped, so
        /// 2510 keeps 25 hours.
        /// </summary>
        public static TimeOfDay FromPtTime(int time)
        {
            var minutes = time % 100;
            var hours = time / 100;

            return new TimeOfDay()
            {
                Minutes = minutes,
                Hours = hours
            };
        }

        /// <summary>
        /// Uses the same split as FromPtTime, but TimeSpan carries hours past 23 into days, so 2510
        /// becomes one day, 1 hour and 10 minutes. Seconds are always zero.
        /// </summary>
        public System.TimeSpan GetTimeSpanFromPtTime(int time)
        {
            var minutes = time % 100;
            var hours = time / 100;
            return new System.TimeSpan(hours, minutes, 0);
        }

        /// <summary>
        /// Whole hours including days are used, so 25:10 becomes 2510, and a negative span
        /// gives a negative value.
        /// </summary>
        public int GetPtTimeFromTimeSpan(System.TimeSpan time)
        {
            return (int)time.TotalHours * 100 + time.Minutes;
        }
    }
}
