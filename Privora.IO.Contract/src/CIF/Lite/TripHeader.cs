/*
 * Holds one trip header: weekday and bank holiday strings, validity dates, its trip times, and
 * optional assistance and facility data. The parameterless constructor sets VehicleType to Bus.
 * The line-parsing constructor chains to it, so a header built from a line also starts as Bus. It
 * then fills its code, day and date fields through QS extension methods on the line and sets Index
 * to -1. Neither constructor sets PTNetworkId, so it stays 0 until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class TripHeader
    {
        public int PTNetworkId { get; set; }

        public int TripHeaderId { get; set; }

        public int RouteHeaderId { get; set; }

        public string Code { get; set; }

        public string Monday { get; set; }

        public string Tuesday { get; set; }

        public string Wednesday { get; set; }

        public string Thursday { get; set; }

        public string Friday { get; set; }

        public string Saturday { get; set; }

        public string Sunday { get; set; }

        public string BankHoliday { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
        /// <summary>
        /// The list starts empty, so new instances can take trip times without a null check. The
        /// setter can still replace it with null.
        /// </summary>
        public List<TripTime> TripTimes { get; set; } = new List<TripTime>();

        public VehicleType VehicleType { get; set; }

        public int Index { get; set; }

        public bool Suspend { get; set; }

        public AssistanceService AssistanceService { get; set; }

        public ServiceFacilitySet ServiceFacilitySet { get; set; }

        public TripHeader()
        {
            VehicleType = VehicleType.Bus;
        }

        /// <summary>
        /// The chained this() call runs first, so the Bus default is in place before the fields
        /// taken from the line are set.
        /// </summary>
        public TripHeader(int id, int routeHeaderId, string lineQS) : this()
        {
            TripHeaderId = id;
            RouteHeaderId = routeHeaderId;
            Code = lineQS.QSCode();
            Monday = lineQS.QSMonday();
            Tuesday = lineQS.QSTuesday();
            Wednesday = lineQS.QSWednesday();
            Thursday = lineQS.QSThursday();
            Friday = lineQS.QSFriday();
            Saturday = lineQS.QSSaturday();
            Sunday = lineQS.QSSunday();
            BankHoliday = lineQS.QSBankHoliday();
            StartDate = lineQS.QSStartDate();
            EndDate = lineQS.QSEndDate();
            // Index starts at -1 here, not at the int default 0, and the parameterless constructor
            // leaves it at 0.
            Index = -1;
        }
    }
}
