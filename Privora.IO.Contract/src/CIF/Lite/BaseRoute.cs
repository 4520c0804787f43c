/*
 * Abstract serializable base that ties a route to its network and service ids.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public abstract class BaseRoute
    {
        public int PTNetworkId { get; set; }

        public int RouteId { get; set; }

        public int ServiceId { get; set; }

        protected BaseRoute() { }
    }
}
