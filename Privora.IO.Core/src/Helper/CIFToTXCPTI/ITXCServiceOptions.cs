/*
 * Inputs for building services in the CIFToTXCPTI conversion: the journeys plus a separate array
 * of master journeys, a NOC licence map, route references keyed by int, both accessibility record
 * lists, and read-only lists of QD, QL, QY and ZS records.
 */
using Privora.IO.Contract;
using Privora.IO.Contract.Model.TXC.Accessibility;
using System.Collections.Generic;

namespace Privora.IO.Core.Helper.CIFToTXCPTI
{
    public interface ITXCServiceOptions<T>
    {
        IReadOnlyList<QsVehicleJourney> Journeys { get; set; }

        QsVehicleJourney[] MasterJourneys { get; set; }

        Dictionary<string, string> NocLicenseMapUsedInCifFile { get; set; }

        Dictionary<int, string> TxcRouteReferences { get; set; }

        List<AccessibilityIF156> Accessibility156s { get; set; }

        List<AccessibilityIF145> Accessibility145s { get; set; }

        IReadOnlyList<QDLine> QdLines { get; set; }

        IReadOnlyList<QLGroup> QlGroups { get; set; }

        IReadOnlyList<QYLine> QyLines { get; set; }

        IReadOnlyList<ZSLine> ZsLines { get; set; }
    }
}
