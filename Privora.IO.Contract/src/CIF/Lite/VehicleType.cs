namespace Privora.IO.Contract.CIF.Lite
{
    /// <summary>
    /// None is zero, the enum default, so an unset field reads None rather than Bus. Each value has
    /// one name: PTNetwork maps the names to the values, and ToString must give back that name.
    /// </summary>
    public enum VehicleType
    {
        None,
        Bus = 1,
        GuidedBusway = 2,
        Coach = 3,
        Tram = 4,
        NationalRail = 5,
        LightRail = 6,
        Tube = 7,
        Ferry = 8,
        Plane = 9,
        CableCar = 10,
        Metro = 11,
        Taxi = 12,
        Hyperloop = 13,
        Unknown = 14,
        WorkAccount = 15
    }
}
