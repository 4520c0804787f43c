/*
 * Named route direction that PTNetwork numbers from 1 and matches by exact Name.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class RouteDirection
    {
        public int PTNetworkId { get; set; }
        public int RouteDirectionId { get; set; }
        public string Name { get; set; }
    }
}
