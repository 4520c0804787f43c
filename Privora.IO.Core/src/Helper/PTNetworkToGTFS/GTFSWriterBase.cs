/*
 * Base of the writers. It keeps the writer data they all share and gives them the network, the
 * time conversion reused from the GTFS reader, and route id lookup.
 */
using Privora.IO.Core.Helper.GTFSToPTNetwork;
using GTFS.Entities;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS
{
    public class GTFSWriterBase
    {
        public GTFSWriterBase(GTFSWriterData gtfsWriterData)
        {
            GTFSWriterData = gtfsWriterData;
        }
        public GTFSWriterData GTFSWriterData { get; }

        public static TimeOfDay FromPtTime(int stringTime)
        {
            return GTFSReaderBase.FromPtTime(stringTime);
        }

        public Contract.CIF.Lite.PTNetwork SpitfirePTNetwork => GTFSWriterData.PTNetwork;

        /// <summary>
        /// Throws KeyNotFoundException if no route id is stored for the header.
        /// </summary>
        public string GetRouteId(int routeHeaderId)
        {
            return GTFSWriterData.RouteHeaderIdToRouteId[routeHeaderId];
        }
    }
}
