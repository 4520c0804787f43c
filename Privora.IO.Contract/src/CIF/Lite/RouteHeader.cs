/*
 * Route header that ties a code to a service and a direction, with navigation lists that start
 * empty. PTNetwork may pass -1 for an unresolved service or direction, and it is stored unchecked.
 */
using System;
using System.Collections.Generic;
using Privora.IO.Contract.Model.Fare;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class RouteHeader 
    {
        public int PTNetworkId { get; set; }
        public int RouteHeaderId { get; set; }
        public int ServiceId { get; set; }
        public int RouteDirectionId { get; set; }
        public string Code { get; set; }
        public int NumberOfStops { get; set; }
        public int MasterId { get; set; }
       public int Index { get; set; }
        public string Description { get; set; }
        public List<RouteStop> RouteStops { get; set; } = new List<RouteStop>();
        public List<FareTicket> UserTickets { get; set; } = new List<FareTicket>();
        public List<FarePass> Passes { get; set; } = new List<FarePass>();
        public bool Suspend { get; set; }
        public List<TripHeader> TripHeaders { get; set; } = new List<TripHeader>();
        public Service Service { get; set; }

        public RouteHeader()
        {
            
        }
        /// <summary>
        /// MasterId is -1 through this constructor but stays 0 through the parameterless one.
        /// </summary>
        public RouteHeader(int id, int serviceId, int routeDirectionId, string qsCode)
        {
            MasterId = -1;
            RouteHeaderId = id;
            ServiceId = serviceId;
            RouteDirectionId = routeDirectionId;
            Code = qsCode;
        }
    }
}
