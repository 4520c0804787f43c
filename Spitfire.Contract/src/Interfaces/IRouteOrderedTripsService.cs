/*
 * Declares an internal contract that turns trip headers into an OrderedRouteTripsOutput.
 */
using System.Collections.Generic;
using Privora.IO.Contract.CIF.Lite;

namespace Spitfire.Contract.Interfaces
{
    internal interface IRouteOrderedTripsService
    {
        OrderedRouteTripsOutput GetOrderedRouteTrips(IEnumerable<TripHeader> tripHeaders);
    }
}
