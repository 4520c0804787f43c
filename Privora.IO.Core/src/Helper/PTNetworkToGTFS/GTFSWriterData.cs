/*
 * State shared by all writers of one conversion: the source network, plus id maps that earlier
 * writers fill and later writers read.
 */
using System.Collections.Generic;
using Privora.IO.Contract.CIF.Lite;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS
{
    public class GTFSWriterData
    {
        public GTFSWriterData(PTNetwork ptNetwork)
        {
            PTNetwork = ptNetwork;
            // Only these two maps start empty. TripIdTripCode, StopIdStopCode and
            // TripHeaderCodeTripId stay null until WriteTrips and WriteStops assign them.
            RouteHeaderIdToRouteId = new Dictionary<int, string>();
            ServiceIdTripHeaderIds = new Dictionary<int, List<int>>();
            InternalProjection = 27700;
        }


        public PTNetwork PTNetwork { get; set; }
        public Dictionary<int, List<int>> ServiceIdTripHeaderIds { get; set; }
        public Dictionary<int, string> RouteHeaderIdToRouteId { get; set; }
        public Dictionary<int, string> TripIdTripCode { get; set; }
        public Dictionary<int, string> StopIdStopCode { get; set; }
        public int InternalProjection { get; set; }
        public int ExternalProjection { get; set; }
        public Dictionary<string, int> TripHeaderCodeTripId { get; set; }
    }
}
