/*
 * Builds trip headers and their per-stop trip times from a GTFS feed for each given service, and
 * flags the weekdays each trip runs within a date range. GetTripHeadersAndTripTimes drives the
 * work: for each service it finds the GTFS route and keeps the trips whose calendar meets the
 * range. Each kept trip yields a header built from its stop times, plus any headers made from
 * frequencies. A header whose stop-time sequence matches one already kept on the same route header
 * is not added; its weekday flags are ORed into the kept one. Header ids come from a static
 * counter shared by all instances, while trip time ids restart at 1 on each call.
 */
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Core.Extensions;
using GTFS.Entities;
using GTFS.Entities.Enumerations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    public class GTFSTripReader : GTFSReaderBase
    {
        /// <summary>
        /// Static, so every reader instance and every call share it and ids keep rising rather than
        /// restarting per import.
        /// </summary>
        private static int _tripHeaderPk;
        /// <summary>
        /// Weekday flags on TripHeader are strings, "1" for runs and "0" for does not run.
        /// </summary>
        private const string StringTrue = "1";
        private const string StringFalse = "0";
        // A trip's last stop has next stop 0 and next times 0, as the CIF reader and the calculations mark it.
        private const int MissingStopId = 0;
        private const int MissingStopTime = 0;
        private readonly GTFSFrequencyReader _gtfsFrequencyReader;
        /// <summary>
        /// Maps a route header id and the hash of a trip's stop-time sequence to the first header
        /// kept with that key; later matches only merge their weekday flags into it.
        /// </summary>
        private readonly Dictionary<(int routeHeaderId, int tripTimeHashcode), TripHeader> _tripSequenceHashDictionary = new Dictionary<(int routeHeaderId, int tripTimeHashcode), TripHeader>();
        /// <summary>
        /// Keyed by GTFS service id alone, so a cached weekday set reflects the date range of the
        /// call that first filled it.
        /// </summary>
        private readonly Dictionary<string, HashSet<DayOfWeek>> _calendarDatesCache = new Dictionary<string, HashSet<DayOfWeek>>();

        public GTFSTripReader(GTFSReaderData gtfsReaderData, GTFSFrequencyReader gtfsFrequencyReader) : base(gtfsReaderData)
        {
            _gtfsFrequencyReader = gtfsFrequencyReader;
        }

        /// <summary>
        /// Assumes every service id has an entry in RouteIds and every kept trip's route, direction
        /// and headsign key is in RouteIdDirectionIdRouteIndex. New headers are appended to the
        /// route headers reached through the services.
        /// </summary>
        public void GetTripHeadersAndTripTimes(List<Service> services, DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default)
        {
            // A lookup gives an empty sequence for a route id with no trips, so such a service
            // simply adds nothing.
            var tripGroupedByRouteId = GtfsFeed.Trips.ToLookup(trip => trip.RouteId, trip => trip);

            var dateRange = GetDatesRange(startDate, endDate);

            foreach (var service in services)
            {
                var routeId = GTFSReaderData.RouteIds[service.ServiceId];

                foreach (var trip in tripGroupedByRouteId[routeId])
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // An empty set means the trip's calendar has no date inside the range, so the
                    // trip is skipped.
                    var daysOfWeek = GetSelectedDateIntersectWithCalendars(dateRange, trip.ServiceId);
                    //if trip is operative within specific date range
                    if (daysOfWeek.Any())
                    {
                        var routeHeader = GTFSReaderData.RouteIdDirectionIdRouteIndex[(trip.RouteId, trip.Direction, trip.Headsign)];

                        var tripHeaders = GetTripHeaders(trip);

                        //Set trip header properties
                        foreach (var tripHeader in tripHeaders)
                        {
                            // For example, with a range of one full week and a weekday-only
                            // calendar, Monday to Friday become "1" and Saturday and Sunday "0".
                            UpdateTripHeaderDayOfWeek(tripHeader, service.VehicleType, startDate, endDate, daysOfWeek);
                            CheckDuplicateHeaderAndAdd(routeHeader, tripHeader, trip.Id);
                        }
                    }
                }
            }

            // Walks every trip header under the services, including ones that were already there
            // before this call.
            var tripHeaderResult = services.SelectMany(s => s.RouteHeaders.SelectMany(r => r.TripHeaders));

            var tripTimesResult = tripHeaderResult.SelectMany(t => t.TripTimes);
            // Numbering follows the order service, route header, trip header and then stop,
            // starting at 1.
            SetTripTimeIds(tripTimesResult);
        }

        private void CheckDuplicateHeaderAndAdd(RouteHeader routeHeader, TripHeader tripHeader, string tripId)
        {
            // The hash depends on stop order, so the same stops visited in a different order give
            // a different key.
            var tripTimeHashCode = GetSequenceHashCode(tripHeader.TripTimes);
            var tripHeaderKey = (routeHeader.RouteHeaderId, tripTimeHashCode);
            if (_tripSequenceHashDictionary.ContainsKey(tripHeaderKey))
            {
                // The duplicate header gets no id and is dropped along with its trip times; only
                // its weekdays survive, in the kept header.
                MatchWorkingDaysBetweenTripHeaders(_tripSequenceHashDictionary[tripHeaderKey], tripHeader);
            }
            else
            {
                // An id is given only to headers that are kept, so discarded duplicates do not use
                // up numbers.
                UpdateTripHeaderId(tripHeader, routeHeader.RouteHeaderId, tripId);
                _tripSequenceHashDictionary.Add(tripHeaderKey, tripHeader);
                routeHeader.TripHeaders.Add(tripHeader);
            }
        }

        private List<TripHeader> GetTripHeaders(Trip trip)
        {
            var tripHeaders = new List<TripHeader>(); 
            var tripHeader = new TripHeader();
            var tripResult = GetTripTimesByTripId(trip.Id);
            tripHeader.TripTimes.AddRange(tripResult);
            tripHeaders.Add(tripHeader);
            // The base header comes first; the frequency reader derives its extra headers from the
            // base header's trip times.
            tripHeaders.AddRange(GetTripTimesFromFrequencies(tripHeader, trip ));

            return tripHeaders;
        }

        private int GetSequenceHashCode(IEnumerable<TripTime> sequence)
        {
            // Seeded with 487 and multiplied by 31 per item. A single trip time hashing to h gives
            // 15097 + h; large values wrap on overflow in an unchecked context.
            return sequence.Aggregate(487, (current, item) => (current * 31) + GetHashCode(item));
        }

        private List<DateTime> GetDatesRange(DateTime startDate, DateTime endDate)
        {
            // Start from zero to include the start date
            startDate = startDate.Date;
            endDate = endDate.Date;
            // Both ends count, so 1 to 3 January gives Days 2 and three dates. An end date one day
            // before the start gives an empty list, and an earlier end makes the count negative,
            // so Enumerable.Range throws.
            return Enumerable.Range(0, 1 + endDate.Subtract(startDate).Days)
                .Select(offset => startDate.AddDays(offset))
                .Select(x => x.Date)
                .ToList();
        }

        /// <summary>
        /// ORs each weekday into the first header and leaves the second unchanged, so a day stays
        /// "1" if either header runs on it.
        /// </summary>
        private void MatchWorkingDaysBetweenTripHeaders(TripHeader tripHeader, TripHeader tripHeader2)
        {
            tripHeader.Saturday = tripHeader.Saturday == StringTrue || tripHeader2.Saturday == StringTrue ? StringTrue : StringFalse;
            tripHeader.Sunday = tripHeader.Sunday == StringTrue || tripHeader2.Sunday == StringTrue ? StringTrue : StringFalse;
            tripHeader.Monday = tripHeader.Monday == StringTrue || tripHeader2.Monday == StringTrue ? StringTrue : StringFalse;
            tripHeader.Tuesday = tripHeader.Tuesday == StringTrue || tripHeader2.Tuesday == StringTrue ? StringTrue : StringFalse;
            tripHeader.Wednesday = tripHeader.Wednesday == StringTrue || tripHeader2.Wednesday == StringTrue ? StringTrue : StringFalse;
            tripHeader.Thursday = tripHeader.Thursday == StringTrue || tripHeader2.Thursday == StringTrue ? StringTrue : StringFalse;
            tripHeader.Friday = tripHeader.Friday == StringTrue || tripHeader2.Friday == StringTrue ? StringTrue : StringFalse;
        }

        private int GetHashCode(TripTime obj)
        {
            // Only stop, departure and arrival take part; the next-stop fields are ignored. Stop
            // 1, departure 2 and arrival 3 give (397 ^ 2) = 399, then 399 * 397 = 158403, then
            // 158403 ^ 3 = 158400.
            return (((obj.StopId * 397) ^ obj.DepartureTime) * 397) ^ obj.ArrivalTime;
        }

        private void UpdateTripHeaderDayOfWeek(TripHeader tripHeader, VehicleType vehicleType, DateTime startDate, DateTime endDate, ICollection<DayOfWeek> daysOfWeek)
        {
            // All seven flags are overwritten, so any earlier flags on the header are lost.
            tripHeader.VehicleType = vehicleType;
            tripHeader.StartDate = startDate;
            tripHeader.EndDate = endDate;
            tripHeader.Friday = daysOfWeek.Contains(DayOfWeek.Friday) ? StringTrue : StringFalse;
            tripHeader.Sunday = daysOfWeek.Contains(DayOfWeek.Sunday) ? StringTrue : StringFalse;
            tripHeader.Monday = daysOfWeek.Contains(DayOfWeek.Monday) ? StringTrue : StringFalse;
            tripHeader.Tuesday = daysOfWeek.Contains(DayOfWeek.Tuesday) ? StringTrue : StringFalse;
            tripHeader.Wednesday = daysOfWeek.Contains(DayOfWeek.Wednesday) ? StringTrue : StringFalse;
            tripHeader.Thursday = daysOfWeek.Contains(DayOfWeek.Thursday) ? StringTrue : StringFalse;
            tripHeader.Saturday = daysOfWeek.Contains(DayOfWeek.Saturday) ? StringTrue : StringFalse;
        }

        private void UpdateTripHeaderId(TripHeader tripHeader, int routeHeaderId, string tripId)
        {
            // Incremented before use, so the first id ever given is 1.
            _tripHeaderPk++;
            tripHeader.TripHeaderId = _tripHeaderPk;
            tripHeader.RouteHeaderId = routeHeaderId;
            tripHeader.Code = tripId;
            foreach (var tripTime in tripHeader.TripTimes)
            {
                tripTime.TripHeaderId = tripHeader.TripHeaderId;
            }
        }

        private HashSet<DayOfWeek> GetSelectedDateIntersectWithCalendars(List<DateTime> userSelectedDateRange, string serviceId)
        {
            if (_calendarDatesCache.Keys.Contains(serviceId))
            {
                return _calendarDatesCache[serviceId];
            }

            // Leaves calendar null when the service has no regular calendar, so only its calendar
            // dates are used.
            GTFSReaderData.ServiceCalendarsDictionary.TryGetValue(serviceId, out var calendar);

            var calendarDates = GTFSReaderData.CalendarDatesGroupingByServiceId.ContainsKey(serviceId) ? GTFSReaderData.CalendarDatesGroupingByServiceId[serviceId] : new List<CalendarDate>();

            var calendarDatesRange = GetCalendarDateRange(calendar, calendarDates);

            // For example, a week from Monday and a weekday calendar with Wednesday removed give
            // {Monday, Tuesday, Thursday, Friday}.
            var result = userSelectedDateRange.Intersect(calendarDatesRange).Select(x => x.DayOfWeek).ToHashSet();

            _calendarDatesCache.Add(serviceId, result);

            return result;
        }

        private List<DateTime> GetCalendarDateRange(Calendar calendar, List<CalendarDate> calendarDates)
        {
            var result = new List<DateTime>();

            if (calendar != null)
            {
                result.AddRange(GetDatesRange(calendar.StartDate, calendar.EndDate));
                RemoveNonOperativeDates(calendar, result);
            }

            // A lookup yields an empty sequence for an exception type that never occurs, so a
            // missing group needs no check.
            var calendarDatesGroupingByStatus = calendarDates.ToLookup(date => date.ExceptionType, calendarDate => calendarDate.Date);

            // Added dates go in before removals are applied, so a date both added and removed ends
            // up removed.
            result.AddRange(calendarDatesGroupingByStatus[ExceptionType.Added]);
            result.RemoveAll(x => calendarDatesGroupingByStatus[ExceptionType.Removed].Contains(x));

            // Distinct drops an added date that the regular calendar already contained.
            return result.Distinct().ToList();
        }

        /// <summary>
        /// Removes every date whose weekday is switched off in the calendar.
        /// </summary>
        private void RemoveNonOperativeDates(Calendar calendar, List<DateTime> result)
        {
            if (!calendar.Friday)
            {
                result.RemoveAll(x => x.DayOfWeek == DayOfWeek.Friday);
            }

            if (!calendar.Monday)
            {
                result.RemoveAll(x => x.DayOfWeek == DayOfWeek.Monday);
            }

            if (!calendar.Tuesday)
            {
                result.RemoveAll(x => x.DayOfWeek == DayOfWeek.Tuesday);
            }

            if (!calendar.Wednesday)
            {
                result.RemoveAll(x => x.DayOfWeek == DayOfWeek.Wednesday);
            }

            if (!calendar.Thursday)
            {
                result.RemoveAll(x => x.DayOfWeek == DayOfWeek.Thursday);
            }

            if (!calendar.Saturday)
            {
                result.RemoveAll(x => x.DayOfWeek == DayOfWeek.Saturday);
            }

            if (!calendar.Sunday)
            {
                result.RemoveAll(x => x.DayOfWeek == DayOfWeek.Sunday);
            }
        }

        private List<TripTime> GetTripTimesByTripId(string tripId)
        {
            var tripTimeResult = new List<TripTime>();
            // Stops are sorted by StopSequence so that each trip time follows the order of the
            // ride.
            var values = GTFSReaderData.TripIdStops.Value[tripId].OrderBy(x => x.StopSequence);
            tripTimeResult = values.Select(x =>
            {
                // Null for the last stop, which then gets the zero markers for its next stop and
                // times; missing stop times also become 0.
                var nextStopTime = GTFSReaderData.GetNextStopTime(tripId, x.StopSequence);
                var currentTripTime = new TripTime
                {
                    ArrivalTime = x.ArrivalTime?.ToPTTime() ?? MissingStopTime,
                    DepartureTime = x.DepartureTime?.ToPTTime() ?? MissingStopTime,
                    StopId = GTFSReaderData.StopIds[x.StopId],
                    NextStopId = nextStopTime == null ? MissingStopId : GTFSReaderData.StopIds[nextStopTime.StopId],
                    NextStopArrivalTime = nextStopTime?.ArrivalTime?.ToPTTime() ?? MissingStopTime,
                    NextStopDepartureTime = nextStopTime?.DepartureTime?.ToPTTime() ?? MissingStopTime
                };
                return currentTripTime;
            }).ToList();

            return tripTimeResult;
        }

        private IEnumerable<TripHeader> GetTripTimesFromFrequencies(TripHeader tripHeader, Trip trip)
        {
            return _gtfsFrequencyReader.GetTripHeadersTripTimesByFrequencies(trip, tripHeader.TripTimes);
        }

        private void SetTripTimeIds(IEnumerable<TripTime> tripTimesResult)
        {
            // Restarts at 1 on each call, unlike the static trip header counter.
            var id = 0;
            foreach (var tripTime in tripTimesResult)
            {
                id++;
                tripTime.TripTimeId = id;
            }
        }
    }
}
