/*
 * Builds one GTFS agency per distinct operator in the network's services, naming it after that
 * operator's legal name. The agency URL is a web search link for the escaped legal name, and a
 * null name gives an empty query rather than throwing.
 */
using Privora.IO.Contract.CIF.Lite;
using GTFS.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS
{
    /// <summary>
    /// Writes the GTFS Agency
    /// </summary>
    public class GTFSAgencyWriter : GTFSWriterBase
    {
        public GTFSAgencyWriter(GTFSWriterData gtfsWriterData)
            : base(gtfsWriterData)
        {

        }

        /// <summary>
        /// Write Agencies
        /// </summary>
        public IEnumerable<Agency> WriteAgencies()
        {
            // Services are grouped by OperatorId. If two services share an operator but carry
            // different legal names, they still yield a single agency, named after whichever
            // service comes first.
            return SpitfirePTNetwork.Services
                .GroupBy(
                    info => info.OperatorId)
                .Select(
                    group => new
                    {
                        OperatorId = group.Key,
                        OperatorLegalName = group.First().OperatorLegalName,
                    })
                .Select(
                    x => new Agency
                    {
                        Id = x.OperatorId,
                        Name = x.OperatorLegalName,
                        URL = string.Format("{0}{1}", "https://www.google.com/search?q=", System.Uri.EscapeDataString(x.OperatorLegalName ?? string.Empty)),
                    })
                .ToList();
        }
    }
}
