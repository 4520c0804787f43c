namespace Privora.IO.Contract.GMLRoad
{
    /// <summary>
    /// Provides enumeration of vehicle qualifiers
    /// </summary>
    public enum VehicleQualifierTypes
    {
        /// <summary>
        /// Unknown comes last, so the zero default is Buses rather than Unknown.
        /// </summary>
        Buses,
        Cycles,
        Taxis,
        Coaches,
        MotorVehicles,
        PermitHolders,
        AllVehicles,
        Unknown
    }
}
