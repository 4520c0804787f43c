/*
 * A stop is a PrivoraPoint with network and stop IDs, code, name, town and a Suspend flag, and its
 * StopId is -1 until a constructor sets it. The QL/QB constructor reads name and code from the QL
 * line, and coordinates and town only when a QB line is given.
 */
using PointMap;
using PointMap.Geometry;
using PointMap.Interfaces;
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class Stop : PrivoraPoint, IShadowCopy<Stop>
    {
        public Stop()
        {
            StopId = -1;
        }

        public Stop(double x, double y) : this()
        {
            XCoord = x;
            YCoord = y;
        }

        private Stop(int ptNetworkId, int id) : this()
        {
            StopId = id;
            PTNetworkId = ptNetworkId;
        }

        public Stop(int ptNetworkId, int id, string lineQL, string lineQB) : this(ptNetworkId, id)
        {
            Name = lineQL.QLStopName().TrimEnd();
            if (!string.IsNullOrEmpty(lineQB))
            {
                XCoord = lineQB.QBStopXcoord();
                YCoord = lineQB.QBStopYcoord();
                Town = lineQB.QBStopTown().TrimEnd();
            }
            Code = lineQL.QLStopLocation();
        }

        public Stop(int ptNetworkId, int id, string code) : this(ptNetworkId, id)
        {
            Code = code;
        }

        public int PTNetworkId { get; set; }
        public int StopId { get; set; }
        public string Town { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public bool Suspend { get; set; }

        /// <summary>
        /// PTNetworkId and Suspend are not copied, so the copy has 0 and false. On a DRTStop the
        /// copy is a plain Stop without RouteId.
        /// </summary>
        public Stop ShadowCopy()
        {
            return new Stop
            {
                Id = Id,
                XCoord = XCoord,
                YCoord = YCoord,
                StopId = StopId,
                Town = Town,
                Name = Name,
                Code = Code
            };
        }
    }

    [Serializable]
    public class DRTStop : Stop
    {
        public int RouteId { get; set; }
    }
}
