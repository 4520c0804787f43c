/*
 * Abstract serializable base holding the fields shared by services. These are the network and
 * service ids, operator, vehicle and accessibility details, and the import and update timestamps.
 * LastUpdatedDate is nullable and stays null for a service that has never been updated. The list
 * and child-record properties are not initialised here, so they start as null.
 */
using System;
using System.Collections.Generic;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public abstract class BaseService
    {
        public int PTNetworkId { get; set; }

        public int ServiceId { get; set; }

        public string Number { get; set; }

        public string OperatorId { get; set; }

        public string OperatorLegalName { get; set; }

        public List<OperatorAccessibilityBooking> OperatorAccessibilityBookings { get; set; }

        public AssistanceService AssistanceService { get; set; }

        public ServiceFacilitySet ServiceFacilitySet { get; set; }

        public string HeadSign { get; set; }

        public string NameOnVehicle { get; set; }

        public string NumberOnVehicle { get; set; }

        public string Notes { get; set; }

        public VehicleType VehicleType { get; set; }

        public DateTime ImportedDate { get; set; }

        public DateTime? LastUpdatedDate { get; set; }

        public bool Suspend { get; set; }

        public string Description { get; set; }

        public string VehicleTypeCode { get; set; }

        public string WheelchairAccessible { get; set; }

        public AccessVehicleEquipment AccessVehicleEquipment { get; set; }

        public VehiclePassengerInfoEquipment VehiclePassengerInfoEquipment { get; set; }

        public WheelchairVehicleEquipment WheelchairVehicleEquipment { get; set; }

        protected BaseService() { }
    }
}
