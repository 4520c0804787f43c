/*
 * Serializable fare ticket holding currency, name, profile and sales package, plus a list of
 * origin–destination prices that the constructor initialises to empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract.CIF.Lite;

namespace Privora.IO.Contract.Model.Fare
{
    [Serializable]
    public class FareTicket : IFareBase
    {
        public RouteHeader RouteHeader { get; set; }
        public int FareTicketId { get; set; }
        public string CurrencyType { get; set; }
        public string Name { get; set; }
        public string UserProfile { get; set; }
        public string SalesOfferPackage { get; set; }
        public List<DestinationCombination> DestinationCombinations { get; set; }

        public FareTicket()
        {
            DestinationCombinations = new List<DestinationCombination>();
        }

        /// <summary>
        /// The name is followed by one tab-indented line per combination. Each line shows the
        /// origin and destination stop ids right-aligned to width 3, then the currency text
        /// directly followed by the price.
        /// </summary>
        public override string ToString()
        {
            return Name + ": \r\n\t" + string.Join("\r\n\t", DestinationCombinations.Select(s => $"{s.OriginStop.StopId,3} -> {s.DestinationStop.StopId,3} : {CurrencyType}{s.Price}"));
        }
    }
}
