/*
 * Holds the settings for the CIF-to-TXC PTI conversion: output file names, mode and licence
 * lookups, the network, stops keyed by string, and a background worker.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Privora.IO.Contract;

namespace Privora.IO.Core.Helper.CIFToTXCPTI
{
    public sealed class TXCPTIConverterOptions : ITXCPTIConverterOptions
    {
        public string Accessibility145sFileName { get; set; }
        public string Accessibility156sFileName { get; set; }
        public Dictionary<string, string> ModeMapper { get; set; }
        public Dictionary<string, string> NocLicenceMapUsedInCifFile { get; set; }
        public PTNetwork PtNetwork { get; set; }
        public Dictionary<string, NaPTANStop> Stops { get; set; }
        public BackgroundWorker Worker { get; set; }
    }
}
