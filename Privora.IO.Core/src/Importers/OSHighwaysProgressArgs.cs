using System;

namespace Privora.IO.Core.Importers
{
    /// <summary>Progress of OSHighwaysBuilder.ReadNetwork: the step's message and the percentage done.</summary>
    public class OSHighwaysProgressArgs : EventArgs
    {
        public string Message { get; set; }
        public double Percent { get; set; }
    }
}
