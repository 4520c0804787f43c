/*
 * Builds GTFS V1 fare attributes and fare rules from GTFSWriterData and returns them as one named
 * tuple.
 */
using GTFS.Entities;
using System.Collections.Generic;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS.Contracts
{
    public interface IGTFSFareV1Writer
    {
        (IList<FareAttribute> FareAttributes, IList<FareRule> FareRules) GetFares(GTFSWriterData gtfsWriterData);
    }
}
