/*
 * Links one stop to one route header; StopSequence is -1 unless a sequence is passed, as with
 * PTNetwork's QS-line AddRouteStop.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class RouteStop
    {
        public int PTNetworkId { get; set; }
        public int RouteStopId { get; set; }
        public int RouteHeaderId { get; set; }
        public int StopId { get; set; }
        public int StopSequence { get; set; }
        public RouteStop()
        {
        }
        public RouteStop(int id,int routeHeaderId , int stopId, int stopSeq = -1)
        {
            StopSequence = stopSeq;
            RouteStopId = id;
            RouteHeaderId = routeHeaderId;
            StopId = stopId;
        }
    }
}
