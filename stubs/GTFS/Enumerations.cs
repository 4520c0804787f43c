// Stand-in for the GTFS library (a fork of itinero/GTFS, not served here): the enumerations of
// GTFS.Entities.Enumerations that the converters use, with the numbers GTFS files carry.
namespace GTFS.Entities.Enumerations
{
    /// <summary>direction_id of trips.txt.</summary>
    public enum DirectionType
    {
        OneDirection = 0,
        OppositeDirection = 1
    }

    /// <summary>exception_type of calendar_dates.txt.</summary>
    public enum ExceptionType
    {
        Added = 1,
        Removed = 2
    }

    /// <summary>payment_method of fare_attributes.txt.</summary>
    public enum PaymentMethodType
    {
        OnBoard = 0,
        BeforeBoarding = 1
    }

    /// <summary>distance_type of fare_leg_rules.txt: stops travelled or real distance.</summary>
    public enum DistanceTypeEnum
    {
        MinMaxNbOfStops = 0,
        MinMaxRealDistance = 1
    }

    /// <summary>
    /// route_type of routes.txt: the basic values 0 to 12 and the extended route types, whose
    /// value / 100 is the extended class (1 rail, 2 coach, 4 urban rail, 7 bus, 11 air, 13 aerial
    /// lift, 15 taxi...).
    /// </summary>
    public enum RouteTypeExtended
    {
        Tram = 0,
        SubwayMetro = 1,
        Rail = 2,
        Bus = 3,
        Ferry = 4,
        CableTram = 5,
        AerialLift = 6,
        Funicular = 7,
        Trolleybus = 11,
        Monorail = 12,
        HighSpeedRailService = 101,
        LongDistanceTrains = 102,
        SuburbanRailway = 109,
        AllCoachServices = 209,
        MetroService = 401,
        UndergroundService = 402,
        MonorailService = 405,
        Metro = 500,
        Underground = 600,
        ShareTaxiService = 717,
        AirService = 1100,
        CableCar = 1302,
        TaxiService = 1500
    }
}
