/*
 * Serializable fare record that pairs an origin stop with a destination stop, an optional price
 * and a fare ticket.
 */
using System;
using Privora.IO.Contract.CIF.Lite;

namespace Privora.IO.Contract.Model.Fare
{
    [Serializable]
    public class DestinationCombination
    {
        public int CombinationId { get; set; }
        public RouteStop OriginStop { get; set; }

        public RouteStop DestinationStop { get; set; }
        public float? Price { get; set; }

        public FareTicket FareTicket { get; set; }

        /// <summary>
        /// A null stop or a null price prints as empty text.
        /// </summary>
        public override string ToString()
        {
            return $"{OriginStop?.StopId} -> {DestinationStop?.StopId} : {Price}";
        }
    }
}
