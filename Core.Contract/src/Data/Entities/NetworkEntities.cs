using System.Collections.Generic;

namespace GARLELIO.Services.Data.Entities
{
    /// <summary>
    /// The public-transport network tables of a project database, one row set per PTNetworkId.
    /// Each table's key follows the code-first convention (Id or the type name with Id).
    /// </summary>
    public class PTNetworkHeader
    {
        /// <summary>
        /// Every table in this file except AccessibilityBooking and RoadNetwork carries this id,
        /// which scopes its rows to one network.
        /// </summary>
        public int PTNetworkId { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// One service of a network; its equipment ids are optional.
    /// </summary>
    public class Service
    {
        public int ServiceId { get; set; }

        public int PTNetworkId { get; set; }

        public string Number { get; set; }

        public string OperatorId { get; set; }

        public int VehicleType { get; set; }

        /// <summary>
        /// The three equipment ids are nullable, so a service may carry any or none of them.
        /// </summary>
        public int? AccessVehicleEquipmentId { get; set; }

        public int? VehiclePassengerInfoEquipmentId { get; set; }

        public int? WheelchairVehicleEquipmentId { get; set; }

        /// <summary>
        /// Virtual, so Entity Framework can load the bookings lazily through a proxy.
        /// </summary>
        public virtual ICollection<AccessibilityBooking> OperatorAccessibilityBookings { get; set; }
    }

    /// <summary>
    /// Has no PTNetworkId; a booking reaches its network only through its ServiceId.
    /// </summary>
    public class AccessibilityBooking
    {
        public int Id { get; set; }

        public int ServiceId { get; set; }

        public string BookingMethod { get; set; }

        public string TelNationalNumber { get; set; }
    }

    /// <summary>
    /// Assistance services and facility sets are attached per service here and per trip in the
    /// TripHeader tables below.
    /// </summary>
    public class ServiceAssistanceService
    {
        public int Id { get; set; }

        public int PTNetworkId { get; set; }

        public int ServiceId { get; set; }

        public string Name { get; set; }
    }

    public class ServiceServiceFacilitySet
    {
        public int Id { get; set; }

        public int PTNetworkId { get; set; }

        public int ServiceId { get; set; }

        public string FareClasses { get; set; }
    }

    public class AccessVehicleEquipment
    {
        public int Id { get; set; }

        public int PTNetworkId { get; set; }

        public string Name { get; set; }
    }

    public class VehiclePassengerInfoEquipment
    {
        public int Id { get; set; }

        public int PTNetworkId { get; set; }

        public string Name { get; set; }
    }

    public class WheelchairVehicleEquipment
    {
        public int Id { get; set; }

        public int PTNetworkId { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Each route belongs to one Service through ServiceId.
    /// </summary>
    public class RouteHeader
    {
        public int RouteHeaderId { get; set; }

        public int PTNetworkId { get; set; }

        public int ServiceId { get; set; }

        public virtual Service Service { get; set; }
    }

    public class TripHeader
    {
        public int TripHeaderId { get; set; }

        public int PTNetworkId { get; set; }

        /// <summary>
        /// Nullable, so a trip may have no route and its RouteHeader is then null.
        /// </summary>
        public int? RouteHeaderId { get; set; }

        public string Code { get; set; }

        public virtual RouteHeader RouteHeader { get; set; }

        /// <summary>
        /// Virtual, so the times load lazily; joined by TripTime.TripHeaderId.
        /// </summary>
        public virtual ICollection<TripTime> TripTimes { get; set; }
    }

    public class TripHeaderAssistanceService
    {
        public int Id { get; set; }

        public int PTNetworkId { get; set; }

        public int TripHeaderId { get; set; }

        public string Name { get; set; }
    }

    public class TripHeaderServiceFacilitySet
    {
        public int Id { get; set; }

        public int PTNetworkId { get; set; }

        public int TripHeaderId { get; set; }

        public string FareClasses { get; set; }
    }

    public class TripTime
    {
        public int TripTimeId { get; set; }

        public int PTNetworkId { get; set; }

        public int? TripHeaderId { get; set; }

        /// <summary>
        /// Stop and both times are nullable, unlike RouteStop.StopId, so a trip time can exist
        /// without them.
        /// </summary>
        public int? StopId { get; set; }

        public int? ArrivalTime { get; set; }

        public int? DepartureTime { get; set; }

        public virtual TripHeader TripHeader { get; set; }
    }

    public class RouteStop
    {
        public int RouteStopId { get; set; }

        public int PTNetworkId { get; set; }

        /// <summary>
        /// Nullable, so a route stop may belong to no route.
        /// </summary>
        public int? RouteHeaderId { get; set; }

        public int StopId { get; set; }

        /// <summary>
        /// Gives the place of the stop along its route.
        /// </summary>
        public int StopSequence { get; set; }
    }

    public class Stop
    {
        public int StopId { get; set; }

        public int PTNetworkId { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Town { get; set; }

        public double XCoord { get; set; }

        public double YCoord { get; set; }
    }

    /// <summary>
    /// Has no PTNetworkId; a job names its road network through ResultHeader.RoadNetworkId.
    /// </summary>
    public class RoadNetwork
    {
        public int RoadNetworkId { get; set; }

        public string Name { get; set; }
    }
}
