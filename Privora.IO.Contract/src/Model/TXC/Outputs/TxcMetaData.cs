/*
 * Plain container for a schema version, a string-to-string map of vehicle types, and a start date
 * and end date.
 */
using System;
using System.Collections.Generic;

namespace Privora.IO.Contract.Model.TXC.Outputs
{
    public class TxcMetaData
    {
        public string SchemaVersion { get; set; }
        public Dictionary<string, string> VehiclesTypes { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
