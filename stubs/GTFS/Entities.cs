// Stand-in for the GTFS library (a fork of itinero/GTFS, not served here): the entities of the
// standard GTFS files, with the members the converters use. Each property is one column of the
// file named in the class summary.
using System;
using GTFS.Entities.Enumerations;

namespace GTFS.Entities
{
    public abstract class GTFSEntity
    {
    }

    /// <summary>A time of a GTFS day; hours may pass 23 for trips that run past midnight.</summary>
    public struct TimeOfDay
    {
        public int Hours { get; set; }
        public int Minutes { get; set; }
    }

    /// <summary>agency.txt</summary>
    public class Agency : GTFSEntity
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string URL { get; set; }
    }

    /// <summary>stops.txt; AreaId comes from stop_areas.txt.</summary>
    public class Stop : GTFSEntity
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Zone { get; set; }
        public string AreaId { get; set; }
    }

    /// <summary>routes.txt</summary>
    public class Route : GTFSEntity
    {
        public string Id { get; set; }
        public string AgencyId { get; set; }
        public string ShortName { get; set; }
        public string LongName { get; set; }
        public string Description { get; set; }
        public RouteTypeExtended Type { get; set; }
        public string NetworkId { get; set; }
    }

    /// <summary>trips.txt</summary>
    public class Trip : GTFSEntity
    {
        public string Id { get; set; }
        public string RouteId { get; set; }
        public string ServiceId { get; set; }
        public string Headsign { get; set; }
        public DirectionType? Direction { get; set; }
    }

    /// <summary>stop_times.txt</summary>
    public class StopTime : GTFSEntity
    {
        public string TripId { get; set; }
        public TimeOfDay? ArrivalTime { get; set; }
        public TimeOfDay? DepartureTime { get; set; }
        public string StopId { get; set; }
        public uint StopSequence { get; set; }
    }

    /// <summary>calendar.txt</summary>
    public class Calendar : GTFSEntity
    {
        public string ServiceId { get; set; }
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    /// <summary>calendar_dates.txt</summary>
    public class CalendarDate : GTFSEntity
    {
        public string ServiceId { get; set; }
        public DateTime Date { get; set; }
        public ExceptionType ExceptionType { get; set; }
    }

    /// <summary>fare_attributes.txt; Transfers null means unlimited transfers.</summary>
    public class FareAttribute : GTFSEntity
    {
        public string FareId { get; set; }
        public string Price { get; set; }
        public string CurrencyType { get; set; }
        public PaymentMethodType PaymentMethod { get; set; }
        public uint? Transfers { get; set; }
        public string AgencyId { get; set; }
        public string TransferDuration { get; set; }
    }

    /// <summary>fare_rules.txt</summary>
    public class FareRule : GTFSEntity
    {
        public string FareId { get; set; }
        public string RouteId { get; set; }
        public string OriginId { get; set; }
        public string DestinationId { get; set; }
        public string ContainsId { get; set; }
    }

    /// <summary>frequencies.txt; the times are kept as written (HH:MM:SS).</summary>
    public class Frequency : GTFSEntity
    {
        public string TripId { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string HeadwaySecs { get; set; }
    }

    /// <summary>shapes.txt; the points of a shape are kept in shape_pt_sequence order.</summary>
    public class Shape : GTFSEntity
    {
        public string Id { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? DistanceTravelled { get; set; }
    }
}
