/*
 * Serializable fare pass record, usable as an IFareBase, holding a name, user profile, offer
 * package, duration, a non-null price with its currency, and a route header.
 */
using System;
using Privora.IO.Contract.CIF.Lite;

namespace Privora.IO.Contract.Model.Fare
{
    [Serializable]
    public class FarePass : IFareBase
    {
        public int PassId { get; set; }
        public string Name { get; set; }
        public string UserProfile { get; set; }
        public string SalesOfferPackage { get; set; }
        public string Duration { get; set; }
        public float Price { get; set; }
        public string CurrencyType { get; set; }
        public RouteHeader RouteHeader { get; set; }
    }
}
