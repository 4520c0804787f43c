namespace Privora.IO.Contract.GMLRoad
{
    /// <summary>
    /// Provides enumeration of vehicle qualifier uses
    /// </summary>
    public enum VehicleQualifierUses
    {
        /// <summary>
        /// Zero default is LocalBuses; Unknown is last.
        /// </summary>
        LocalBuses,
        Taxis,
        Access,
        PermitHolders,
        LoadingAndUnloading,
        Unknown
    }
}
