using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Privora.IO.Contract.CIF.Lite;

namespace Core.Service.Spitfire
{
    /// <summary>
    /// PT networks of the project database, read whole into PTNetwork objects.
    /// </summary>
    public partial class PTNetworkService
    {
        /// <summary>
        /// The network with this id: its services, trips, trip times, route stops and stops.
        /// Single throws when no network has the id.
        /// </summary>
        public object GetSingle(int id)
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                var header = spitfireContext.PTNetworks.AsNoTracking().Single(n => n.PTNetworkId == id);
                var serviceIds = spitfireContext.Services.Where(s => s.PTNetworkId == id).Select(s => s.ServiceId).ToList();
                var routeHeaderIds = new HashSet<int>(spitfireContext.RouteHeaders.Where(r => r.PTNetworkId == id).Select(r => r.RouteHeaderId));

                var network = new PTNetwork { Name = header.Name };
                network.Services.AddRange(GetServices(spitfireContext, id, serviceIds));
                network.TripHeaders = GetTripHeaders(spitfireContext, id, routeHeaderIds).ToList();
                network.TripTimes = GetTripTimes(spitfireContext, id);
                network.RouteStops = GetRouteStops(spitfireContext, id, routeHeaderIds);
                network.Stops = GetStops(spitfireContext, id);
                return network;
            }
        }

        public string GetNameById(int? id)
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                return spitfireContext.PTNetworks.Where(n => n.PTNetworkId == id).Select(n => n.Name).FirstOrDefault();
            }
        }
    }
}
