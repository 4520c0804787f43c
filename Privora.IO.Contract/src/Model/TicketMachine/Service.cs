/*
 * Holds one service's code, its inbound and outbound stop lists and its nested fare tables, all
 * created empty so callers can add to them at once.
 */
using System.Collections.Generic;

namespace Privora.IO.Contract.Model.TicketMachine
{
    public class Service
    {
        public string Servicecode { get; set; }
        public List<Stop> InboundStops { get; set; }
        public List<Stop> OutboundStops { get; set; }
        public Dictionary<string, Dictionary<int, Dictionary<int, int>>> Fares { get; set; }

        public Service(string servicecode)
        {
            this.Servicecode = servicecode;
            this.Fares = new Dictionary<string, Dictionary<int, Dictionary<int, int>>>();
            this.InboundStops = new List<Stop>();
            this.OutboundStops = new List<Stop>();
        }
    }
}
