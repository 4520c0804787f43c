/*
 * Event data that carries a PTNetwork together with a path when the TXC importer completes.
 */
using Privora.IO.Contract.CIF.Lite;
using System;

namespace Privora.IO.Contract.Model.TXC.Args
{
    public class TXCImporterCompletedArgs : System.EventArgs
    {
        public PTNetwork PTNetwork { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// Both values are stored exactly as given, without null checks.
        /// </summary>
        public TXCImporterCompletedArgs(PTNetwork network, string path)
        {
            PTNetwork = network;
            Path = path;
        }
    }
}
