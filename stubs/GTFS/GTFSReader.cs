// Stand-in for the GTFS library (a fork of itinero/GTFS, not served here): reads a GTFS feed from
// a zip or a folder into a GTFSFeed (the standard files and the fares v2 files the converters
// read), and the entity readers that read one file of an extracted feed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GTFS.Entities;
using GTFS.Entities.Collections;
using GTFS.Entities.Enumerations;
using GTFS.Entities.FareV2;
using GTFS.GTFSReadWriter.Contracts;
using GTFS.IO;
using Calendar = GTFS.Entities.Calendar;

namespace GTFS.GTFSReadWriter.Contracts
{
    public interface IGTFSEntityReader<T>
    {
        /// <summary>The file the entities are read from, e.g. calendar.txt.</summary>
        string EntityFileName { get; }

        IEnumerable<T> Read(string directory);
    }
}

namespace GTFS.GTFSReadWriter
{
    public class GTFSEntityReader<T> : IGTFSEntityReader<T>
    {
        private readonly Func<GTFSRow, T> _parse;

        protected GTFSEntityReader(string entityFileName, Func<GTFSRow, T> parse)
        {
            EntityFileName = entityFileName;
            _parse = parse;
        }

        public string EntityFileName { get; }

        public IEnumerable<T> Read(string directory)
        {
            using var reader = new StreamReader(Path.Combine(directory, EntityFileName));
            return GTFSRow.Read(reader).Select(_parse).ToList();
        }
    }

    public class CalendarReader : GTFSEntityReader<Calendar>
    {
        public CalendarReader() : base("calendar.txt", GTFSReader.ReadCalendar) { }
    }

    public class CalendarDateReader : GTFSEntityReader<CalendarDate>
    {
        public CalendarDateReader() : base("calendar_dates.txt", GTFSReader.ReadCalendarDate) { }
    }

    public class RouteReader : GTFSEntityReader<Route>
    {
        public RouteReader() : base("routes.txt", GTFSReader.ReadRoute) { }
    }
}

namespace GTFS
{
    public class GTFSRequiredFileMissingException : Exception
    {
        public GTFSRequiredFileMissingException(string fileName)
            : base($"The GTFS feed has no {fileName}, which is required.")
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    /// <summary>One row of a GTFS file, its fields found by column name.</summary>
    public class GTFSRow
    {
        private readonly Dictionary<string, int> _columns;
        private readonly string[] _fields;

        private GTFSRow(Dictionary<string, int> columns, string[] fields)
        {
            _columns = columns;
            _fields = fields;
        }

        /// <summary>The rows after the header row.</summary>
        public static IEnumerable<GTFSRow> Read(TextReader reader)
        {
            Dictionary<string, int> columns = null;
            foreach (var fields in GTFSCsv.ReadRows(reader))
            {
                if (columns == null)
                {
                    columns = new Dictionary<string, int>();
                    for (var i = 0; i < fields.Length; i++)
                        columns.TryAdd(fields[i].Trim(), i);
                    continue;
                }
                yield return new GTFSRow(columns, fields);
            }
        }

        /// <summary>The field, or an empty string when the column or the field is missing.</summary>
        public string this[string column] =>
            _columns.TryGetValue(column, out var i) && i < _fields.Length ? _fields[i].Trim() : string.Empty;

        public double Double(string column) => string.IsNullOrEmpty(this[column]) ? 0 : double.Parse(this[column], CultureInfo.InvariantCulture);

        public double? NullableDouble(string column) => string.IsNullOrEmpty(this[column]) ? null : double.Parse(this[column], CultureInfo.InvariantCulture);

        public float? Float(string column) => string.IsNullOrEmpty(this[column]) ? null : float.Parse(this[column], CultureInfo.InvariantCulture);

        public int? Int(string column) => string.IsNullOrEmpty(this[column]) ? null : int.Parse(this[column], CultureInfo.InvariantCulture);

        public bool Bool(string column) => this[column] == "1";

        public DateTime Date(string column) => DateTime.ParseExact(this[column], "yyyyMMdd", CultureInfo.InvariantCulture);

        /// <summary>HH:MM:SS, where HH may be 24 or more; the seconds are not kept.</summary>
        public TimeOfDay? Time(string column)
        {
            var parts = this[column].Split(':');
            if (parts.Length < 2)
                return null;
            // The library's TimeOfDay holds seconds too; in this stub 08:15:30 is read as 08:15.
            return new TimeOfDay { Hours = int.Parse(parts[0], CultureInfo.InvariantCulture), Minutes = int.Parse(parts[1], CultureInfo.InvariantCulture) };
        }
    }

    public class GTFSReader
    {
        private static readonly string[] RequiredFiles = { "agency.txt", "stops.txt", "routes.txt", "trips.txt", "stop_times.txt" };

        /// <summary>
        /// Reads the feed in a .zip file or in a folder. The required files must be there, and
        /// calendar.txt or calendar_dates.txt; optional files that are missing leave their
        /// collections empty.
        /// </summary>
        public GTFSFeed Read(string path)
        {
            using var zip = Directory.Exists(path) ? null : ZipFile.OpenRead(path);
            var files = zip != null
                ? zip.Entries.Where(e => e.Name.Length > 0).GroupBy(e => e.Name).ToDictionary(g => g.Key, g => (Func<Stream>)g.First().Open)
                : Directory.GetFiles(path).ToDictionary(f => Path.GetFileName(f), f => (Func<Stream>)(() => File.OpenRead(f)));

            foreach (var required in RequiredFiles)
            {
                if (!files.ContainsKey(required))
                    throw new GTFSRequiredFileMissingException(required);
            }
            if (!files.ContainsKey("calendar.txt") && !files.ContainsKey("calendar_dates.txt"))
                throw new GTFSRequiredFileMissingException("calendar.txt or calendar_dates.txt");

            IEnumerable<GTFSRow> Rows(string name)
            {
                if (!files.TryGetValue(name, out var open))
                    return Enumerable.Empty<GTFSRow>();
                using var reader = new StreamReader(open());
                return GTFSRow.Read(reader).ToList();
            }
            void Fill<T>(IEntityCollection<T> collection, string name, Func<GTFSRow, T> parse)
            {
                foreach (var row in Rows(name))
                    collection.Add(parse(row));
            }

            var feed = new GTFSFeed();
            Fill(feed.Agencies, "agency.txt", r => new Agency { Id = r["agency_id"], Name = r["agency_name"], URL = r["agency_url"] });
            Fill(feed.Stops, "stops.txt", r => new Stop
            {
                Id = r["stop_id"], Name = r["stop_name"], Latitude = r.Double("stop_lat"), Longitude = r.Double("stop_lon"), Zone = r["zone_id"]
            });
            Fill(feed.Routes, "routes.txt", ReadRoute);
            Fill(feed.Trips, "trips.txt", r => new Trip
            {
                Id = r["trip_id"], RouteId = r["route_id"], ServiceId = r["service_id"], Headsign = r["trip_headsign"],
                Direction = (DirectionType?)r.Int("direction_id")
            });
            Fill(feed.StopTimes, "stop_times.txt", r => new StopTime
            {
                TripId = r["trip_id"], ArrivalTime = r.Time("arrival_time"), DepartureTime = r.Time("departure_time"), StopId = r["stop_id"],
                StopSequence = uint.Parse(r["stop_sequence"], CultureInfo.InvariantCulture)
            });
            Fill(feed.Calendars, "calendar.txt", ReadCalendar);
            Fill(feed.CalendarDates, "calendar_dates.txt", ReadCalendarDate);
            Fill(feed.FareAttributes, "fare_attributes.txt", r => new FareAttribute
            {
                FareId = r["fare_id"], Price = r["price"], CurrencyType = r["currency_type"], PaymentMethod = (PaymentMethodType)(r.Int("payment_method") ?? 0),
                Transfers = (uint?)r.Int("transfers"), AgencyId = r["agency_id"], TransferDuration = r["transfer_duration"]
            });
            Fill(feed.FareRules, "fare_rules.txt", r => new FareRule
            {
                FareId = r["fare_id"], RouteId = r["route_id"], OriginId = r["origin_id"], DestinationId = r["destination_id"], ContainsId = r["contains_id"]
            });
            Fill(feed.Frequencies, "frequencies.txt", r => new Frequency
            {
                TripId = r["trip_id"], StartTime = r["start_time"], EndTime = r["end_time"], HeadwaySecs = r["headway_secs"]
            });
            // The points of each shape in sequence order, the shapes in the order they first appear.
            var shapes = Rows("shapes.txt").GroupBy(r => r["shape_id"])
                .SelectMany(g => g.OrderBy(r => r.Int("shape_pt_sequence")))
                .Select(r => new Shape { Id = r["shape_id"], Latitude = r.Double("shape_pt_lat"), Longitude = r.Double("shape_pt_lon"), DistanceTravelled = r.NullableDouble("shape_dist_traveled") });
            foreach (var shape in shapes)
                feed.Shapes.Add(shape);

            Fill(feed.FareLegRules, "fare_leg_rules.txt", r => new FareLegRules
            {
                FareLegName = r["fare_leg_name"], NetworkId = r["network_id"], FromAreaId = r["from_area_id"], ToAreaId = r["to_area_id"],
                ContainsAreaId = r["contains_area_id"], IsSymmetrical = r.Bool("is_symmetrical"), MinDistance = r.Float("min_distance"),
                MaxDistance = r.Float("max_distance"), DistanceType = (DistanceTypeEnum?)r.Int("distance_type"), Amount = r.Float("amount"),
                Currency = r["currency"], FareProductId = r["fare_product_id"], FareContainerId = r["fare_container_id"], RiderCategoryId = r["rider_category_id"]
            });
            Fill(feed.FareProducts, "fare_products.txt", r => new FareProducts
            {
                FareProductId = r["fare_product_id"], FareProductName = r["fare_product_name"], Amount = r.Float("amount"), Currency = r["currency"]
            });
            Fill(feed.Areas, "areas.txt", r => new Areas { AreaId = r["area_id"], AreaName = r["area_name"] });
            Fill(feed.RiderCategories, "rider_categories.txt", r => new RiderCategories { RiderCategoryId = r["rider_category_id"], RiderCategoryName = r["rider_category_name"] });
            Fill(feed.FareContainers, "fare_containers.txt", r => new FareContainers { FareContainerId = r["fare_container_id"], FareContainerName = r["fare_container_name"] });

            // stop_areas.txt puts stops into the areas of the fares v2 rules.
            var stops = feed.Stops.GroupBy(s => s.Id).ToDictionary(g => g.Key, g => g.First());
            foreach (var row in Rows("stop_areas.txt"))
            {
                if (stops.TryGetValue(row["stop_id"], out var stop))
                    stop.AreaId = row["area_id"];
            }
            return feed;
        }

        internal static Route ReadRoute(GTFSRow r) => new Route
        {
            Id = r["route_id"], AgencyId = r["agency_id"], ShortName = r["route_short_name"], LongName = r["route_long_name"],
            Description = r["route_desc"], Type = (RouteTypeExtended)(r.Int("route_type") ?? 0), NetworkId = r["network_id"]
        };

        internal static Calendar ReadCalendar(GTFSRow r) => new Calendar
        {
            ServiceId = r["service_id"], Monday = r.Bool("monday"), Tuesday = r.Bool("tuesday"), Wednesday = r.Bool("wednesday"),
            Thursday = r.Bool("thursday"), Friday = r.Bool("friday"), Saturday = r.Bool("saturday"), Sunday = r.Bool("sunday"),
            StartDate = r.Date("start_date"), EndDate = r.Date("end_date")
        };

        internal static CalendarDate ReadCalendarDate(GTFSRow r) => new CalendarDate
        {
            ServiceId = r["service_id"], Date = r.Date("date"), ExceptionType = (ExceptionType)(r.Int("exception_type") ?? 1)
        };
    }
}
