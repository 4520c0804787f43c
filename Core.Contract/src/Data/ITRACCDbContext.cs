using System;
using System.Data.Entity;
using GARLELIO.Services.Data.Entities;

namespace Core.Contract.Data
{
    /// <summary>
    /// The tables of a project database.
    /// </summary>
    public interface ITRACCDbContext : IDisposable
    {
        /// <summary>
        /// Each set is an interface with a setter, so any IDbSet implementation can stand in for a
        /// table.
        /// </summary>
        IDbSet<PTNetworkHeader> PTNetworks { get; set; }

        IDbSet<Service> Services { get; set; }

        IDbSet<ServiceAssistanceService> ServiceAssistanceServices { get; set; }

        IDbSet<ServiceServiceFacilitySet> ServiceServiceFacilitySets { get; set; }

        IDbSet<AccessVehicleEquipment> AccessVehicleEquipments { get; set; }

        IDbSet<VehiclePassengerInfoEquipment> VehiclePassengerInfoEquipments { get; set; }

        IDbSet<WheelchairVehicleEquipment> WheelchairVehicleEquipments { get; set; }

        IDbSet<RouteHeader> RouteHeaders { get; set; }

        IDbSet<TripHeader> TripHeaders { get; set; }

        IDbSet<TripHeaderAssistanceService> TripHeaderAssistanceServices { get; set; }

        IDbSet<TripHeaderServiceFacilitySet> TripHeaderServiceFacilitySets { get; set; }

        IDbSet<TripTime> TripTimes { get; set; }

        IDbSet<RouteStop> RouteStops { get; set; }

        IDbSet<Stop> Stops { get; set; }

        IDbSet<RoadNetwork> RoadNetworks { get; set; }

        IDbSet<ResultHeader> ResultHeaders { get; set; }

        IDbSet<Result> Results { get; set; }

        IDbSet<PTALResultHeader> PTALResultHeaders { get; set; }

        IDbSet<PTALResult> PTALResults { get; set; }

        IDbSet<OriginHeader> OriginHeaders { get; set; }

        IDbSet<DestinationHeader> DestinationHeaders { get; set; }

        /// <summary>
        /// Writes all tracked changes in one call and returns the number of entries written.
        /// </summary>
        int SaveChanges();
    }
}
