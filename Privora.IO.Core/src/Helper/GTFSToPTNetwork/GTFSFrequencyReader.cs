/*
 * Expands a template trip into timed copies for each frequency window of a GTFS feed. The
 * constructor groups the feed's frequency rows by trip id once.
 * GetTripHeadersTripTimesByFrequencies walks each window of the given trip in headway steps and
 * shallow-copies the template times for each step. UpdateTimes then shifts those copies through
 * GetTime, which goes through the base class's hhmm conversions. Each copy gets its own new
 * TripHeader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract.CIF.Lite;
using GTFS;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    public class GTFSFrequencyReader : GTFSReaderBase
    {
        private readonly Dictionary<string, List<GTFS.Entities.Frequency>> _frequencies;

        public GTFSFrequencyReader(GTFSReaderData gtfsReaderData)
            : base(gtfsReaderData)
        {
            _frequencies = GtfsFeed.Frequencies.GroupBy(f => f.TripId).ToDictionary(x => x.Key, x => x.ToList());
        }

        /// <summary>
        /// Despite the parameter name, the offset is added: 0815 with +30 minutes gives 08:45,
        /// returned as 845. Any seconds in the offset are lost, because the result keeps only hours
        /// and minutes.
        /// </summary>
        private int GetTime(int time, TimeSpan subtract)
        {
            var difference = GetTimeSpanFromPtTime(time).Add(subtract);
            return GetPtTimeFromTimeSpan(difference);
        }

        public IEnumerable<TripHeader> GetTripHeadersTripTimesByFrequencies(GTFS.Entities.Trip trip, IList<TripTime> tripTimes)
        {
            var tripHeaders = new List<TripHeader>();

            // A trip with no frequency rows yields an empty list rather than any copy.
            if (!_frequencies.ContainsKey(trip.Id))
            {
                return tripHeaders;
            }

            var frequencies = _frequencies[trip.Id];
            foreach (var frequency in frequencies)
            {
                var startTime = TimeSpan.Parse(frequency.StartTime).TotalSeconds;
                var endTime = TimeSpan.Parse(frequency.EndTime).TotalSeconds;
                var headWaySecs = int.Parse(frequency.HeadwaySecs);
                // A zero or negative headway would never advance the loop below, so such rows are
                // skipped.
                if (headWaySecs <= 0)
                    continue;

                // The end time is inclusive. Example: a template departing 0800, a window from
                // 08:00:00 to 09:00:00 and a headway of 1800 give offsets 0, +30 and +60 minutes.
                // The zero offset is skipped, which leaves two copies.
                for (double time = startTime; time <= endTime; time += headWaySecs)
                {
                    // The template's first departure is the anchor, so tripTimes must not be empty
                    // once a frequency row with a positive headway exists.
                    var firstTimeInSchedule = GetTimeSpanFromPtTime(tripTimes.First().DepartureTime);
                    var timeToSubtract = TimeSpan.FromSeconds(time).Subtract(firstTimeInSchedule);
                    // Offsets under one second either way are skipped, so no copy
                    // falls at the template's first departure.
                    if (Math.Abs(timeToSubtract.TotalSeconds) < 1)
                        continue;
                    var tripHeader = new TripHeader();
                    tripHeaders.Add(tripHeader);
                    var copiedTripTimes = tripTimes.Select(t => t.ShadowCopy()).ToList(); //use a shallow copy
                    UpdateTimes(copiedTripTimes, timeToSubtract, tripHeader);
                    tripHeader.TripTimes.AddRange(copiedTripTimes);

                }
            }

            return tripHeaders;
        }

        /// <summary>
        /// Shifts every copied time, the next stop's times included, by the offset and points it at the
        /// new header.
        /// </summary>
        private void UpdateTimes(IEnumerable<TripTime> copiedTripTimes, TimeSpan subtract, TripHeader copyOfTripHeader)
        {
            foreach (var tripTime in copiedTripTimes)
            {
                tripTime.ArrivalTime = GetTime(tripTime.ArrivalTime, subtract);
                tripTime.DepartureTime = GetTime(tripTime.DepartureTime, subtract);
                // The next stop's times move with the copy; 0 marks the last stop, which has none.
                if (tripTime.NextStopId != 0)
                {
                    tripTime.NextStopArrivalTime = GetTime(tripTime.NextStopArrivalTime, subtract);
                    tripTime.NextStopDepartureTime = GetTime(tripTime.NextStopDepartureTime, subtract);
                }
                tripTime.TripHeaderId = copyOfTripHeader.TripHeaderId;
            }
        }
    }
}
