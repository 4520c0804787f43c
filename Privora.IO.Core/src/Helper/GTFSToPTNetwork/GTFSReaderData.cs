/*
 * Builds lookup tables over one GTFS feed once, at construction, so later readers can resolve ids
 * without rescanning the feed. The constructor sets default collections, then stores the feed and
 * the vehicle-type mapper. FillDictionaries then gives stops and routes 1-based internal numbers
 * and indexes trips, routes, calendars, calendar dates, agencies and stop times by their GTFS
 * keys. Validate is a separate later step: it records stops that stop times reference but the stop
 * list lacks, and gives them new numbers. GetNextStopTime reads the per-trip sequence table built
 * here.
 */
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract.CIF.Lite;
using GTFS;
using GTFS.Entities;
using Route = GTFS.Entities.Route;
using GTFS.Entities.Enumerations;
using PointMap;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    /// <summary>
    ///     GTFS data organised for better performance than a direct relation is possible.
    /// </summary>
    public class GTFSReaderData
    {
        public IDictionary<RouteTypeExtended, VehicleType> VehicleTypeMapper { get; }
        public Dictionary<string, string> AgencyNames;
        public Dictionary<string, List<CalendarDate>> CalendarDatesGroupingByServiceId;
        public Dictionary<int, string> RouteIds { get; set; }
        public GTFSFeed GTFSFeed { get; }
        public Dictionary<string, int> GTFSRouteIdIndex;
        public int InternalProjection { get; set; }
        public int ExternalProjection { get; set; }
        public List<ImportException> ImportExceptions { get; private set; }
        public List<KeyValuePair<int, IEnumerable<string>>> RouteHeaderIdPatternsList;
        public Dictionary<int, IList<string>> RouteHeaderIdTripCodes;
        public Dictionary<string, string> RouteShortNames;
        public ILookup<string, string> RouteIdServiceIds;
        public IDictionary<string, Route> Routes;
        public Dictionary<string, Calendar> ServiceCalendarsDictionary;
        public Dictionary<string, int> ServiceIds;
        public Dictionary<string, int> StopIds;
        public Dictionary<string, HashSet<int>> StopZoneIds;
        /// <summary>
        /// Trips of this instance's feed, keyed by trip id.
        /// </summary>
        public Dictionary<string, Trip> Trips;
        public Dictionary<string, Dictionary<uint, StopTime>> StopTimesSequence { get; private set; } = new Dictionary<string, Dictionary<uint, StopTime>>();
        public Dictionary<(string routeId, DirectionType? directionType, string gtfsRouteId), RouteHeader>
            RouteIdDirectionIdRouteIndex { get; set; } = new Dictionary<(string routeId, DirectionType? directionType, string gtfsRouteId), RouteHeader>();
        private ILookup<string, StopTime> _tripIdStops;
        /// <summary>
        /// The lookup is built on the first get and cached in _tripIdStops. Every later get wraps
        /// that same lookup in a new Lazy, so the grouping cost falls on the getter rather than on
        /// Value.
        /// </summary>
        public System.Lazy<ILookup<string, StopTime>> TripIdStops
        {
            get
            {
                if (_tripIdStops == null)
                {
                    _tripIdStops = GTFSFeed.StopTimes.ToLookup(x => x.TripId, x => x);
                }

                return new System.Lazy<ILookup<string, StopTime>>(() => _tripIdStops);
            }
        }

        public GTFSReaderData(GTFSFeed gtfsFeed, IDictionary<RouteTypeExtended, VehicleType> vehicleTypeMapper)
        {
            // The StopIds set here is replaced in FillDictionaries; the other defaults stay as
            // created.
            SetDefaultValues();
            this.GTFSFeed = gtfsFeed;
            VehicleTypeMapper = vehicleTypeMapper;
            FillDictionaries();
        }

        private void SetDefaultValues()
        {
            RouteHeaderIdPatternsList = new List<KeyValuePair<int, IEnumerable<string>>>();
            RouteHeaderIdTripCodes = new Dictionary<int, IList<string>>();
            StopIds = new Dictionary<string, int>();
            ImportExceptions = new List<ImportException>();
        }

        private void FillDictionaries()
        {
            // Stops are numbered in feed order starting at 1; a duplicate stop id makes
            // ToDictionary throw.
            StopIds = GTFSFeed.Stops.Select((stop, i) => new {stopId = stop.Id, index = i})
                .ToDictionary(x => x.stopId, x => x.index + 1);

            // Stops with no zone are left out; each zone maps to the internal numbers of its
            // stops.
            StopZoneIds = GTFSFeed.Stops
                .Where(s => !string.IsNullOrEmpty(s.Zone))
                .GroupBy(s => s.Zone)
                .ToDictionary(x => x.Key, x => x.Select(stop => StopIds[stop.Id]).ToHashSet());

            // DistinctBy keeps the first route for each id, so the 1-based numbering counts each
            // id once.
            var gtfsRoutes = GTFSFeed.Routes.DistinctBy(x => x.Id).ToList();

            GTFSRouteIdIndex = gtfsRoutes.Select((route, i) => new {routeId = route.Id, index = i})
                .ToDictionary(x => x.routeId, x => x.index + 1);

            Trips = GTFSFeed.Trips.ToDictionary(x => x.Id, x => x);
            Routes = GTFSFeed.Routes.ToDictionary(x => x.Id, x => x);

            // This reverses GTFSRouteIdIndex, mapping an internal route number back to its GTFS
            // route id.
            RouteIds = GTFSRouteIdIndex.ToDictionary(x => x.Value, z => z.Key);
            RouteShortNames = GTFSFeed.Routes.ToDictionary(x => x.Id, x => x.ShortName);

            CalendarDatesGroupingByServiceId = GTFSFeed.CalendarDates.GroupBy(x => x.ServiceId)
                .ToDictionary(x => x.Key, x => x.ToList());

            ServiceCalendarsDictionary = GTFSFeed.Calendars.ToDictionary(x => x.ServiceId);
            // Keyed by trip id, with each key giving that trip's service id.
            RouteIdServiceIds = GTFSFeed.Trips.ToLookup(trip => trip.Id, trip => trip.ServiceId);

            // Agencies without an id are skipped, since a null key would make ToDictionary throw.
            AgencyNames = GTFSFeed.Agencies.Where(x => x.Id != null).ToDictionary(x => x.Id, x => x.Name);

            foreach (var g in TripIdStops.Value)
            {
                // For each trip, maps stop sequence to stop time; a sequence repeated within one
                // trip throws.
                StopTimesSequence.Add(g.Key, g.ToDictionary(x => x.StopSequence, x => x));
            }
        }
        public void Validate()
        {
            CheckMissingStops();
        }
        private void CheckMissingStops()
        {
            foreach (var stopTime in GTFSFeed.StopTimes)
            {
                // Once a missing id has been added below, later stop times with that id pass this
                // check, so each missing stop is reported and numbered once.
                if (!StopIds.Keys.Contains(stopTime.StopId))
                {
                    var exception = new StopImportException(LogType.StopNotFoundException, stopTime.StopId, stopTime.StopId ?? "");

                    ImportExceptions.Add(exception);
                    AddMissingStop(stopTime.StopId);
                }
            }
        }

        private int AddMissingStop(string stopID)
        {
            // The new number is one past the current maximum, so stops numbered 1 to 5 give 6. Max
            // throws if StopIds is empty.
            var maxStopId = StopIds.Max(x => x.Value);
            StopIds.Add(stopID, maxStopId + 1);

            return maxStopId;
        }

        internal StopTime GetNextStopTime(string tripId, uint sequence)
        {
            // Looks only for exactly sequence + 1, so the last stop or a gap in the sequence
            // numbers gives default. An unknown trip id throws KeyNotFoundException.
            StopTimesSequence[tripId].TryGetValue(sequence + 1, out var stopTime);

            return stopTime;
        }
    }
}
