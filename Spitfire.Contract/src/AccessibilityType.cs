/*
 * Enumerations shared across the contract: travel modes, calculation kinds, journey outcome
 * categories, network and speed settings. Many members are aliases that reuse the value of an
 * earlier member, so they compare equal and cannot be told apart once a value is stored.
 */
namespace Spitfire.Contract
{

    public enum AccessibilityType
    {
        None,
        PTOnly,
        PTRoad,
        RoadOnly,
        WalkOnly,
        CycleOnly,
        CrowFly,
        /// <summary>
        /// From here on the members add no new values. Walk, Walking, DrivingWalking and BusStop
        /// all equal WalkOnly (4), so a switch cannot hold separate cases for them, and ToString
        /// may return any of these names.
        /// </summary>
        Walk = WalkOnly,
        Cycle = CycleOnly,
        Car = RoadOnly,
        PublicTransport = PTOnly,
        PublicTransportV2 = PTRoad,
        AccessibilityMOT = PTRoad,
        Flexible = PTRoad,
        Walking = WalkOnly,
        DrivingWalking = WalkOnly,
        BusStop = WalkOnly
    }

    public enum CalculationType
    {
        ShortestPath,
        FastestPath,
        TimeBase = FastestPath,
        NetworkTime = FastestPath,
        Walk = FastestPath,
        Range = ShortestPath,
        EarliestArrivalTime = ShortestPath
    }

    public enum CsvResultFormat
    {
        Normal,
        Veltetro,
        Tn
    }

    public enum DRTTreatAllStates
    {
        None,
        Minimum,
        Maximum,
        Average
    }

    public enum InstructionType
    {
        Other,
        NoTurn,
        MandatoryTurn,
        OneWay,
        NoEntry,
        ThroughRoad
    }

    public enum JourneyBreakDown
    {
        None,
        NoStopNearOriginButAccessibleByWalking,
        NoStopNearOriginAndNotAccessibleByWalking,
        WalkTravel,
        NotAccessible,
        SamePoint,
        WalkDirectlyFromOriginToDestination,
        CrowFly,
        /// <summary>
        /// Full and Journey equal None (0), so NumberOfUsagesOfServices counts the legs of such
        /// paths exactly as it does for None.
        /// </summary>
        Full = None,
        Journey = None,
        NoJourney = NotAccessible,
        WalkOnly = WalkDirectlyFromOriginToDestination,
        WalkWithoutWaiting = WalkDirectlyFromOriginToDestination
    }

    public enum JourneyType
    {
        None,
        Bus,
        GuidedBusway,
        Coach,
        Tram,
        NationalRail,
        LightRail,
        Tube,
        Ferry,
        Plane,
        CableCar,
        Metro,
        Walk,
        Taxi,
        Hyperloop,
        Unknown,
    }

    public enum LinkType
    {
        Oneway,
        Twoways
    }

    public enum LocationType
    {
        /// <summary>
        /// Destination is 0, so a default or unset LocationType reads as Destination rather than
        /// None.
        /// </summary>
        Destination,
        Intermediate,
        Origin,
        None,
    }

    public enum NodeType
    {
        Stop,
        Destination,
    }

    public enum SpeedColumn
    {
        Car,
        Cycle,
        Walk,
        Car2,
        Car3,
        Car4,
        Car5,
        Car6
    }

    public enum SpeedDirection
    {
        Undefined,
        CarSpeed,
        ReverseCarSpeed
    }

    public enum SpeedUnits
    {
        ms,
        kmH,
        mps
    }
}
