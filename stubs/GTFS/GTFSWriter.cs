// Stand-in for the GTFS library (a fork of itinero/GTFS, not served here): writes a feed's
// entities as the GTFS .txt files into a folder, fields quoted as the GTFS reference requires.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GTFS.Entities;
using GTFS.IO;

namespace GTFS
{
    public class GTFSWriter
    {
        /// <summary>
        /// Writes agency, stops, routes, trips and stop_times always, the other files only when the
        /// feed holds entities for them. stop_areas.txt holds the stops that have an AreaId.
        /// </summary>
        public void Write(string directory, IGTFSFeed feed)
        {
            WriteFile(directory, "agency", feed.Agencies, true, new[] { "agency_id", "agency_name", "agency_url" },
                a => new[] { a.Id, a.Name, a.URL });
            WriteFile(directory, "stops", feed.Stops, true, new[] { "stop_id", "stop_name", "stop_lat", "stop_lon", "zone_id" },
                s => new[] { s.Id, s.Name, Number(s.Latitude), Number(s.Longitude), s.Zone });
            WriteFile(directory, "routes", feed.Routes, true, new[] { "route_id", "agency_id", "route_short_name", "route_long_name", "route_desc", "route_type", "network_id" },
                r => new[] { r.Id, r.AgencyId, r.ShortName, r.LongName, r.Description, ((int)r.Type).ToString(CultureInfo.InvariantCulture), r.NetworkId });
            WriteFile(directory, "trips", feed.Trips, true, new[] { "route_id", "service_id", "trip_id", "trip_headsign", "direction_id" },
                t => new[] { t.RouteId, t.ServiceId, t.Id, t.Headsign, Number((int?)t.Direction) });
            WriteFile(directory, "stop_times", feed.StopTimes, true, new[] { "trip_id", "arrival_time", "departure_time", "stop_id", "stop_sequence" },
                s => new[] { s.TripId, Time(s.ArrivalTime), Time(s.DepartureTime), s.StopId, s.StopSequence.ToString(CultureInfo.InvariantCulture) });
            WriteFile(directory, "calendar", feed.Calendars, false,
                new[] { "service_id", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday", "sunday", "start_date", "end_date" },
                c => new[] { c.ServiceId, Bool(c.Monday), Bool(c.Tuesday), Bool(c.Wednesday), Bool(c.Thursday), Bool(c.Friday), Bool(c.Saturday), Bool(c.Sunday), Date(c.StartDate), Date(c.EndDate) });
            WriteFile(directory, "calendar_dates", feed.CalendarDates, false, new[] { "service_id", "date", "exception_type" },
                c => new[] { c.ServiceId, Date(c.Date), Number((int)c.ExceptionType) });
            WriteFile(directory, "fare_attributes", feed.FareAttributes, false,
                new[] { "fare_id", "price", "currency_type", "payment_method", "transfers", "agency_id", "transfer_duration" },
                f => new[] { f.FareId, f.Price, f.CurrencyType, Number((int)f.PaymentMethod), f.Transfers?.ToString(CultureInfo.InvariantCulture), f.AgencyId, f.TransferDuration });
            WriteFile(directory, "fare_rules", feed.FareRules, false, new[] { "fare_id", "route_id", "origin_id", "destination_id", "contains_id" },
                f => new[] { f.FareId, f.RouteId, f.OriginId, f.DestinationId, f.ContainsId });
            WriteFile(directory, "frequencies", feed.Frequencies, false, new[] { "trip_id", "start_time", "end_time", "headway_secs" },
                f => new[] { f.TripId, f.StartTime, f.EndTime, f.HeadwaySecs });
            var sequence = 0;
            string lastShape = null;
            WriteFile(directory, "shapes", feed.Shapes, false, new[] { "shape_id", "shape_pt_lat", "shape_pt_lon", "shape_pt_sequence", "shape_dist_traveled" },
                s =>
                {
                    sequence = s.Id == lastShape ? sequence + 1 : 1;
                    lastShape = s.Id;
                    return new[] { s.Id, Number(s.Latitude), Number(s.Longitude), Number(sequence), Number(s.DistanceTravelled) };
                });
            WriteFile(directory, "fare_leg_rules", feed.FareLegRules, false,
                new[] { "fare_leg_name", "network_id", "from_area_id", "to_area_id", "contains_area_id", "is_symmetrical", "min_distance", "max_distance",
                    "distance_type", "amount", "currency", "fare_product_id", "fare_container_id", "rider_category_id" },
                f => new[] { f.FareLegName, f.NetworkId, f.FromAreaId, f.ToAreaId, f.ContainsAreaId, Bool(f.IsSymmetrical), Number(f.MinDistance), Number(f.MaxDistance),
                    Number((int?)f.DistanceType), Number(f.Amount), f.Currency, f.FareProductId, f.FareContainerId, f.RiderCategoryId });
            WriteFile(directory, "fare_products", feed.FareProducts, false, new[] { "fare_product_id", "fare_product_name", "amount", "currency" },
                f => new[] { f.FareProductId, f.FareProductName, Number(f.Amount), f.Currency });
            WriteFile(directory, "areas", feed.Areas, false, new[] { "area_id", "area_name" }, a => new[] { a.AreaId, a.AreaName });
            WriteFile(directory, "stop_areas", feed.Stops.Where(s => !string.IsNullOrEmpty(s.AreaId)), false, new[] { "area_id", "stop_id" },
                s => new[] { s.AreaId, s.Id });
            WriteFile(directory, "rider_categories", feed.RiderCategories, false, new[] { "rider_category_id", "rider_category_name" },
                r => new[] { r.RiderCategoryId, r.RiderCategoryName });
            WriteFile(directory, "fare_containers", feed.FareContainers, false, new[] { "fare_container_id", "fare_container_name" },
                f => new[] { f.FareContainerId, f.FareContainerName });
        }

        private static void WriteFile<T>(string directory, string name, IEnumerable<T> entities, bool always, string[] header, Func<T, string[]> fields)
        {
            var list = entities.ToList();
            if (list.Count == 0 && !always)
                return;
            var file = new GTFSTargetFileStream(File.Create(Path.Combine(directory, name + ".txt")), name);
            file.Write(header);
            foreach (var entity in list)
                file.Write(fields(entity).Select(GTFSCsv.Quote).ToArray());
            file.Close();
        }

        private static string Number(double? value) => value?.ToString(CultureInfo.InvariantCulture);

        private static string Number(float? value) => value?.ToString(CultureInfo.InvariantCulture);

        private static string Number(int? value) => value?.ToString(CultureInfo.InvariantCulture);

        private static string Bool(bool value) => value ? "1" : "0";

        private static string Date(DateTime value) => value.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

        /// <summary>
        /// The library writes a time's own seconds. This stub always writes 00, so a feed time of
        /// 08:15:30 comes back out as 08:15:00.
        /// </summary>
        private static string Time(TimeOfDay? value) => value == null ? null : $"{value.Value.Hours:00}:{value.Value.Minutes:00}:00";
    }
}
