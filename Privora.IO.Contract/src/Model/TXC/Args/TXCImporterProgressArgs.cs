/*
 * Event data for a TXC importer progress notification that carries only a path.
 */
using System;

namespace Privora.IO.Contract.Model.TXC.Args
{
    public class TXCImporterProgressArgs : System.EventArgs
    {
        public string Path { get; set; }
        public TXCImporterProgressArgs(string path)
        {
            Path = path;
        }
    }
}
