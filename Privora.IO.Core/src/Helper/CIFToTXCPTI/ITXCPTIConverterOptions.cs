/*
 * Settings for the CIFToTXCPTI conversion: the names of two accessibility files, string maps for
 * modes and NOC licences, the target PTNetwork, NaPTAN stops keyed by string, and a
 * BackgroundWorker.
 */
using Privora.IO.Contract.Model.TXC.Accessibility;
using System.ComponentModel;
using System.Collections.Generic;
using Privora.IO.Contract;


namespace Privora.IO.Core.Helper.CIFToTXCPTI
{
    public interface ITXCPTIConverterOptions
    {
        string Accessibility145sFileName { get; set; }
        string Accessibility156sFileName { get; set; }

        Dictionary<string, string> ModeMapper { get; set; }

        Dictionary<string, string> NocLicenceMapUsedInCifFile { get; set; }

        PTNetwork PtNetwork { get; set; }

        Dictionary<string, NaPTANStop> Stops { get; set; }

        BackgroundWorker Worker { get; set; }
    }
}
