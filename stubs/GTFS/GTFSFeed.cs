// Stand-in for the GTFS library (a fork of itinero/GTFS, not served here): a GTFS feed as the
// entity collections of its files, fares v1 and v2 included.
using System.Collections.Generic;
using GTFS.Entities;
using GTFS.Entities.Collections;
using GTFS.Entities.FareV2;

namespace GTFS
{
    public interface IGTFSFeed
    {
        IUniqueEntityCollection<Agency> Agencies { get; }
        IUniqueEntityCollection<Stop> Stops { get; }
        IUniqueEntityCollection<Route> Routes { get; }
        IUniqueEntityCollection<Trip> Trips { get; }
        IEntityCollection<StopTime> StopTimes { get; }
        IEntityCollection<Calendar> Calendars { get; }
        IEntityCollection<CalendarDate> CalendarDates { get; }
        IEntityCollection<FareAttribute> FareAttributes { get; }
        IUniqueEntityCollection<FareRule> FareRules { get; }
        IEntityCollection<Frequency> Frequencies { get; }
        IEntityCollection<Shape> Shapes { get; }
        IEntityCollection<FareLegRules> FareLegRules { get; }
        IEntityCollection<FareProducts> FareProducts { get; }
        IEntityCollection<Areas> Areas { get; }
        IEntityCollection<RiderCategories> RiderCategories { get; }
        IEntityCollection<FareContainers> FareContainers { get; }
    }

    public class GTFSFeed : IGTFSFeed
    {
        public IUniqueEntityCollection<Agency> Agencies { get; } = Unique<Agency>((e, id) => e.Id == id);
        public IUniqueEntityCollection<Stop> Stops { get; } = Unique<Stop>((e, id) => e.Id == id);
        public IUniqueEntityCollection<Route> Routes { get; } = Unique<Route>((e, id) => e.Id == id);
        public IUniqueEntityCollection<Trip> Trips { get; } = Unique<Trip>((e, id) => e.Id == id);
        public IEntityCollection<StopTime> StopTimes { get; } = List<StopTime>((e, id) => e.TripId == id);
        public IEntityCollection<Calendar> Calendars { get; } = List<Calendar>((e, id) => e.ServiceId == id);
        public IEntityCollection<CalendarDate> CalendarDates { get; } = List<CalendarDate>((e, id) => e.ServiceId == id);
        public IEntityCollection<FareAttribute> FareAttributes { get; } = List<FareAttribute>((e, id) => e.FareId == id);
        public IUniqueEntityCollection<FareRule> FareRules { get; } = Unique<FareRule>((e, id) => e.FareId == id);
        public IEntityCollection<Frequency> Frequencies { get; } = List<Frequency>((e, id) => e.TripId == id);
        public IEntityCollection<Shape> Shapes { get; } = List<Shape>((e, id) => e.Id == id);
        public IEntityCollection<FareLegRules> FareLegRules { get; } = List<FareLegRules>((e, id) => e.FareProductId == id);
        public IEntityCollection<FareProducts> FareProducts { get; } = List<FareProducts>((e, id) => e.FareProductId == id);
        public IEntityCollection<Areas> Areas { get; } = List<Areas>((e, id) => e.AreaId == id);
        public IEntityCollection<RiderCategories> RiderCategories { get; } = List<RiderCategories>((e, id) => e.RiderCategoryId == id);
        public IEntityCollection<FareContainers> FareContainers { get; } = List<FareContainers>((e, id) => e.FareContainerId == id);

        private static IUniqueEntityCollection<T> Unique<T>(System.Func<T, string, bool> hasId) => new UniqueEntityListCollection<T>(new List<T>(), hasId);

        private static IEntityCollection<T> List<T>(System.Func<T, string, bool> hasId) => new EntityListCollection<T>(new List<T>(), hasId);
    }
}
