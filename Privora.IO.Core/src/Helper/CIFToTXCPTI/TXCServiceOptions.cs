/*
 * Holds the parsed CIF inputs for service generation as plain settable properties with no logic.
 * These are the journeys and master journeys, the operator-to-licence map, the route references,
 * both accessibility lists, and the QD, QL, QY and ZS record groups.
 */
using Privora.IO.Contract;
using Privora.IO.Contract.Model.TXC.Accessibility;
using System.Collections.Generic;

namespace Privora.IO.Core.Helper.CIFToTXCPTI
{
    public sealed class TXCServiceOptions : ITXCServiceOptions<TXCServiceOptions>
    {
        public IReadOnlyList<QsVehicleJourney> Journeys { get; set; }
        public QsVehicleJourney[] MasterJourneys { get; set; }
        public Dictionary<string, string> NocLicenseMapUsedInCifFile { get; set; }
        public Dictionary<int,string> TxcRouteReferences { get; set; }
        public List<AccessibilityIF156> Accessibility156s { get; set; }
        public List<AccessibilityIF145> Accessibility145s { get; set; }
        public IReadOnlyList<QDLine> QdLines { get; set; }
        public IReadOnlyList<QLGroup> QlGroups { get; set; }
        public IReadOnlyList<QYLine> QyLines { get; set; }
        public IReadOnlyList<ZSLine> ZsLines { get; set; }
    }
}
