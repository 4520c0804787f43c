/*
 * Builds GTFS V2 fare leg rules and fare products from GTFSWriterData and the given routes,
 * returned as one tuple.
 */
using GTFS.Entities;
using GTFS.Entities.FareV2;
using System.Collections.Generic;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS.Contracts
{
    public interface IGTFSFareV2Writer
    {
        (IList<FareLegRules> FareLegRules, IList<FareProducts> FareProducts) GetFares(GTFSWriterData gtfsWriterData, IEnumerable<Route> routes);
    }
}
