/*
 * Event payload raised when an import finishes, carrying the resulting network and the source
 * path.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    public class CIFImporterCompletedArgs : EventArgs
    {
        public PTNetwork PTNetwork { get; set; }

        public string Path { get; set; }

        public CIFImporterCompletedArgs(PTNetwork network, string path)
        {
            PTNetwork = network;
            Path = path;
        }
    }
}
