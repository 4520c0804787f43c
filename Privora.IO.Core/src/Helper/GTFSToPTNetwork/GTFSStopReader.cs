/*
 * Converts the stops of the feed into contract stops, using longitude as X and latitude as Y, and
 * takes each StopId from the shared StopIds table by GTFS stop id. Stops starts as the feed's
 * stops but can be replaced internally before ReadStops is called.
 */
using GTFS.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    public class GTFSStopReader : GTFSReaderBase
    {
        public GTFSStopReader(GTFSReaderData gtfsReaderData) : base(gtfsReaderData)
        {
            Stops = GtfsFeed.Stops;
        }

        internal IEnumerable<Stop> Stops { get; set; }

        public List<Contract.CIF.Lite.Stop> ReadStops()
        {
            return Stops.Select(p => new Contract.CIF.Lite.Stop
            {
                Name = p.Name,
                XCoord = p.Longitude,
                YCoord = p.Latitude,
                Code = p.Id,
                StopId = GTFSReaderData.StopIds[p.Id]
            }).ToList();
        }
    }
}
