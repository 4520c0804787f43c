/*
 * Reads GTFS fare data for a list of route headers and records messages in Logs.
 */
using Privora.IO.Contract.CIF.Lite;
using System.Collections.Generic;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    public interface IGTFSFareReader
    {
        IList<string> Logs { get; set; }
        void ReadFares(IList<RouteHeader> routeHeaders);
    }
}
