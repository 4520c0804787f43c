/*
 * Serializable record pairing a StopId with integer Previous and Next values.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class MasterStop
    {
        public int StopId { get; set; }
        public int Previous { get;set; }
        public int Next { get; set; }
    }
}
