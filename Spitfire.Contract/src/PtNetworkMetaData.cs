/*
 * Lookup tables derived from a public-transport network: trip to vehicle type, trip to route, stop
 * id to stop, and stop position to stop. Each table is built on first read from the network held
 * since construction and is then cached, so later changes to the network are not reflected.
 * StopServiceInfo is a public field that nothing here sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract.CIF.Lite;
using PointMap.Geometry;

namespace Spitfire.Contract
{
    [Serializable]
    public class PtNetworkMetaData
    {
        private readonly PTNetwork _ptNetwork;
        /// <summary>
        /// ToDictionary throws ArgumentException if two trip headers share an id; the same holds
        /// for stop ids below.
        /// </summary>
        public Dictionary<int, VehicleType> TripHeaderToVt => _tripHeaderToVt ?? (_tripHeaderToVt = _ptNetwork.TripHeaders.ToDictionary(t => t.TripHeaderId, t => t.VehicleType));
        private Dictionary<int, VehicleType> _tripHeaderToVt;

        public Dictionary<int, int> TripHeaderToRouteHeader => _tripHeaderToRouteHeader ?? (_tripHeaderToRouteHeader = _ptNetwork.TripHeaders.ToDictionary(t => t.TripHeaderId, t => t.RouteHeaderId));
        private Dictionary<int, int> _tripHeaderToRouteHeader;

        public Dictionary<int, Stop> StopIdToStop => _stopIdToStop ?? (_stopIdToStop = _ptNetwork.Stops.ToDictionary(s => s.StopId, s => s));
        private Dictionary<int, Stop> _stopIdToStop;
        
        public Dictionary<KeyValuePair<double, double>, Stop> StopPositionToStop
        {
            get
            {
                if (_stopPositionToStop == null)
                {
                    var stopPositionToStop = new Dictionary<KeyValuePair<double, double>, Stop>();
                    foreach (var stop in _ptNetwork.Stops)
                    {
                        lock (AddLock)
                        {
                            // Where several stops share a position, only the first one met is
                            // kept. The lock object is static, so it is shared by every instance.
                            if (!stopPositionToStop.ContainsKey(stop.ToKVP()))
                            {
                                stopPositionToStop.Add(stop.ToKVP(), stop);
                            }
                        }
                    }
                    _stopPositionToStop = stopPositionToStop;
                }

                return _stopPositionToStop;
            }
        }
        private Dictionary<KeyValuePair<double, double>, Stop> _stopPositionToStop;

        public PtNetworkMetaData(PTNetwork ptNetwork)
        {
            _ptNetwork = ptNetwork;
        }

        public Dictionary<string, Dictionary<int, KeyValuePair<double, string>>> StopServiceInfo;
        private static readonly object AddLock = new object();
    }
}
