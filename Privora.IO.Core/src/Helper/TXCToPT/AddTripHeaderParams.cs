/*
 * Groups the identifiers, vehicle data, operating days and service details describing one trip
 * header into a single value type.
 */
namespace Privora.IO.Core.Helper.TXCToPT
{
    internal struct AddTripHeaderParams
    {
        public int HeaderId { get; set; }
        public Contract.CIF.Lite.VehicleType VehicleType { get; set; }
        public int RouteHeaderId { get; set; }
        public Contract.VehicleJourney VehicleJourney { get; set; }
        public Contract.DaysOfWeek OperatingDays { get; set; }
        /// <summary>
        /// Unlike the other fields, the bank holiday is held as plain text rather than a typed
        /// value.
        /// </summary>
        public string BankHoliday { get; set; }
        public Contract.AssistanceService AssistanceService { get; set; }
        public Contract.ServiceFacilitySet ServiceFacilitySet { get; set; }
    }
}
