/*
 * Collapses trip headers into GTFS calendars, one per distinct combination of weekday flags and
 * start/end dates. It also records in the shared writer data which trip header ids belong to each
 * service id. The dictionary keys and the calendar ServiceIds both count up from 1 over the same
 * group order, so key n in the map matches calendar "n".
 */
using Privora.IO.Contract.CIF.Lite;
using GTFS.Entities;
using Calendar = GTFS.Entities.Calendar;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS
{
    /// <summary>
    /// Writes the GTFS calendars
    /// </summary>
    public class GTFSCalendarWriter : GTFSWriterBase
    {
        public GTFSCalendarWriter(GTFSWriterData gtfsWriterData)
            : base(gtfsWriterData)
        {

        }

        /// <summary>
        /// Wrtie calendars
        /// </summary>
        public IEnumerable<Calendar> WriteCalendars()
        {
            // ToList fixes the group order, so both numbering passes below walk the groups in the
            // same sequence.
            var runningDays = SpitfirePTNetwork.TripHeaders
                .GroupBy(
                    tripHeader => new
                    {
                        tripHeader.Saturday,
                        tripHeader.Sunday,
                        tripHeader.Monday,
                        tripHeader.Tuesday,
                        tripHeader.Wednesday,
                        tripHeader.Thursday,
                        tripHeader.Friday,
                        tripHeader.StartDate,
                        tripHeader.EndDate,
                    })
                .ToList();

            var serviceId = 0;
            // The key selector increments serviceId as a side effect, giving keys 1, 2, 3 and so
            // on in group order. The result replaces any earlier map on the shared data.
            GTFSWriterData.ServiceIdTripHeaderIds = runningDays
                .ToDictionary(
                    grouping => ++serviceId,
                    grouping => grouping.Select(x => x.TripHeaderId).ToList()
                );


            // Day flags are strings, and only exactly "1" becomes true. "0", null or any other
            // value gives false.
            var transitCalendars = runningDays
                .Select(
                    tripHeader => new Calendar
                    {
                        EndDate = tripHeader.Key.EndDate,
                        StartDate = tripHeader.Key.StartDate,
                        Saturday = tripHeader.Key.Saturday == "1",
                        Sunday = tripHeader.Key.Sunday == "1",
                        Monday = tripHeader.Key.Monday == "1",
                        Tuesday = tripHeader.Key.Tuesday == "1",
                        Thursday = tripHeader.Key.Thursday == "1",
                        Friday = tripHeader.Key.Friday == "1",
                        Wednesday = tripHeader.Key.Wednesday == "1",
                    })
                .ToList();

            var i = 0;
            foreach (var calendar in transitCalendars)
            {
                // Numbering restarts from 1 here, so the third group gets "3", which matches key 3
                // in ServiceIdTripHeaderIds.
                calendar.ServiceId = (++i).ToString(CultureInfo.InvariantCulture);
            }

            return transitCalendars;
        }
    }
}
