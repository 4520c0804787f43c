/*
 * Converts a GTFS feed into a PTNetwork in a fixed sequence. The constructor wraps the feed and
 * vehicle-type map in one GTFSReaderData, validates it, and builds each entity reader over that
 * same shared data. Convert fills a service → route header → trip hierarchy, prunes empty
 * branches, and merges services that share a number and operator. It then flattens the hierarchy
 * into the network's lists, normalises directions and trip-time vehicle types, validates, and
 * finally reads fares. Import exceptions collected in the shared data become log entries and
 * suspended stops, which needs _ptNetwork to have been created by Convert first.
 */
using Privora.IO.Contract.CIF.Lite;
using GTFS;
using GTFS.Entities;
using GTFS.Entities.Enumerations;
using Privora.IO.Core.Helper.GTFSToPTNetwork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Stop = Privora.IO.Contract.CIF.Lite.Stop;
using Direction = Privora.IO.Contract.CIF.Lite.Direction;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    public class Converter
    {
        private readonly GTFSServiceReader _gtfsServiceReader;
        private readonly GTFSStopReader _gtfsStopReader;
        private readonly GTFSTripReader _gtfsTripReader;
        private readonly GTFSRouteHeaderReader _routeHeaderReader;
        private readonly GTFSRouteStopReader _routeStopReader;
        /// <summary>
        /// Network under construction, created by Convert; ProcessImportExceptions and SuspendStop
        /// read it, so public Validate works only after Convert has set it.
        /// </summary>
        private PTNetwork _ptNetwork;
        /// <summary>
        /// Null when the feed carries no fare data of either kind, which turns the fare step in
        /// Convert into a no-op.
        /// </summary>
        private readonly IGTFSFareReader _gtfsFareReader;

        public Converter(GTFSFeed gtfsFeed, IDictionary<RouteTypeExtended, VehicleType> vehicleTypeMapper)
        {
            GTFSReaderData = new GTFSReaderData(gtfsFeed, vehicleTypeMapper);
            // The wrapped data is checked before any reader is built from it.
            GTFSReaderData.Validate();

            _gtfsServiceReader = new GTFSServiceReader(GTFSReaderData);
            _gtfsStopReader = new GTFSStopReader(GTFSReaderData);
            _routeStopReader = new GTFSRouteStopReader(GTFSReaderData);
            // The trip reader gets its own frequency reader over the same shared data.
            _gtfsTripReader = new GTFSTripReader(GTFSReaderData, new GTFSFrequencyReader(GTFSReaderData));
            _gtfsFareReader = GetGTFSFareReader(gtfsFeed);
            _routeHeaderReader = new GTFSRouteHeaderReader(GTFSReaderData);
        }

        internal GTFSReaderData GTFSReaderData { get; }

        /// <summary>
        /// Converts <see cref="GTFSFeed"/> to <see cref="PTNetwork"/>.
        /// </summary>
        /// <param name="startDate">Start date of validity period of GTFSFeed.</param>
        /// <param name="endDate">End date of validity period of GTFSFeed.</param>
        public PTNetwork Convert(DateTime startDate, DateTime endDate, CancellationToken cancellationToken = default)
        {
            // The readers below return nothing and take this list as their target, so their call
            // order is the order in which the hierarchy is filled: route headers first, then trips
            // and route stops under them.
            var services = _gtfsServiceReader.ReadServices();
            _routeHeaderReader.ReadRouteHeaders(services);
            _ptNetwork = new PTNetwork
            {
                Stops = _gtfsStopReader.ReadStops()
            };
            _gtfsTripReader.GetTripHeadersAndTripTimes(services, startDate, endDate, cancellationToken);
            _routeStopReader.ReadRouteStops(services);

            // Pruning runs before merging and flattening, so no flattened list carries a trip
            // header without trip times, a route header without trips, or a service without route
            // headers.
            RemoveEmptyItems(services);

            MergeServices(services);

            _ptNetwork.Services = services.Cast<BaseService>().ToList();
            _ptNetwork.RouteHeaders = services.SelectMany(s => s.RouteHeaders).ToList();
            _ptNetwork.RouteStops = _ptNetwork.RouteHeaders.SelectMany(r => r.RouteStops).ToList();
            // The default directions must be present before SetDirection, which looks them up by
            // name with First and throws if none matches.
            _ptNetwork.RouteDirections.AddRange(GetDefaultRouteDirections());

            SetDirection(_ptNetwork);

            // Trip lists are taken from the route headers only after pruning and merging, so they
            // match the kept hierarchy.
            _ptNetwork.TripHeaders = _ptNetwork.RouteHeaders.SelectMany(r => r.TripHeaders).ToList();
            _ptNetwork.TripTimes = _ptNetwork.TripHeaders.SelectMany(t => t.TripTimes).ToList();

            // Must follow the flattening above, because it joins the flattened TripTimes to
            // TripHeaders.
            UpdateTripTimeVehicleTypes(_ptNetwork);

            Validate(_ptNetwork, cancellationToken);

            _gtfsFareReader?.ReadFares(_ptNetwork.RouteHeaders);
            // Collected after the fare reader has run; with no fare reader this holds whatever the
            // route headers already carried.
            _ptNetwork.UserTickets = _ptNetwork.RouteHeaders.SelectMany(s => s.UserTickets).ToList();
            return _ptNetwork;
        }

        /// <summary>
        /// Prunes bottom-up over ToList snapshots so Remove does not break the running enumeration.
        /// Example: a route header whose only trip header has zero trip times loses that trip, then
        /// is removed itself, and if it was its service's only route header the service goes too.
        /// </summary>
        private void RemoveEmptyItems(List<Service> services)
        {
            foreach (var service in services.ToList())
            {
                foreach (var routeHeader in service.RouteHeaders.ToList())
                {
                    foreach (var tripHeader in routeHeader.TripHeaders.ToList())
                    {
                        if (tripHeader.TripTimes.Count == 0)
                        {
                            routeHeader.TripHeaders.Remove(tripHeader);
                        }
                    }

                    if (routeHeader.TripHeaders.Count == 0)
                    {
                        service.RouteHeaders.Remove(routeHeader);
                    }
                }

                if (service.RouteHeaders.Count == 0)
                {
                    services.Remove(service);
                }
            }
        }

        /// <summary>
        /// Validates PTNetwork.
        /// </summary>
        public void Validate(PTNetwork pTNetwork, CancellationToken cancellationToken = default)
        {
            ProcessImportExceptions();
            var pTNetworkValidator = new PTNetworkValidator(pTNetwork);
            pTNetworkValidator.Validate(cancellationToken);
        }

        /// <summary>
        /// Logs every import exception; stop exceptions additionally mark the stop as suspended.
        /// </summary>
        private void ProcessImportExceptions()
        {
            foreach (var importException in GTFSReaderData.ImportExceptions)
            {
                if (importException is StopImportException)
                {
                    var stopImportException = importException as StopImportException;
                    SuspendStop(stopImportException.StopId);
                }
                _ptNetwork.AddLog(importException.LogType, importException.Message);
            }
        }

        /// <summary>
        /// Matches the exception's stop id against Code. An unknown code adds a suspended
        /// placeholder stop whose StopId is one above the current maximum, e.g. max 41 gives 42.
        /// Max throws if Stops is empty.
        /// </summary>
        private void SuspendStop(string stopId)
        {
            var stop = _ptNetwork.Stops.FirstOrDefault(x => x.Code == stopId);

            if (stop is null)
            {
                _ptNetwork.Stops.Add(new Stop
                {
                    StopId = _ptNetwork.Stops.Max(x => x.StopId) + 1,
                    Code = stopId,
                    Suspend = true
                });
            }
            else
            {
                stop.Suspend = true;
            }
        }

        /// <summary>
        /// Bus routes are split into multiple services when there are split routes, split destinations or short workings.
        /// Need to join all bus routes back into one service.
        /// </summary>
        /// <param name="services">The services to be merged.</param>
        private static void MergeServices(List<Service> services)
        {
            // The key joins number and operator, e.g. number "12" with operator 3 gives "12_3".
            // The first service in each group (in list order) keeps its id and takes over the
            // other services' route headers, including their ServiceId and Service back-reference.
            // The emptied services are removed by id afterwards.
            var groupedServices = services.ToLookup(x => $"{x.Number}_{x.OperatorId}", x => x);
            var serviceIdsToRemove = new List<int>();
            foreach (var serviceGroup in groupedServices)
            {
                var serviceForMerging = serviceGroup.First();
                foreach (var service in serviceGroup.Skip(1))
                {
                    serviceIdsToRemove.Add(service.ServiceId);
                    foreach (var routeHeader in service.RouteHeaders)
                    {
                        routeHeader.ServiceId = serviceForMerging.ServiceId;
                        routeHeader.Service = serviceForMerging;
                        serviceForMerging.RouteHeaders.Add(routeHeader);
                    }
                }
            }
            services.RemoveAll(x => serviceIdsToRemove.Contains(x.ServiceId));
        }

        /// <summary>
        /// Ids are assigned in order: Inbound 1, Outbound 2, Unknown 3.
        /// </summary>
        private static IEnumerable<RouteDirection> GetDefaultRouteDirections()
        {
            var routeDirections = new List<RouteDirection>();
            var i = 0;
            routeDirections.Add(new RouteDirection { Name = Direction.Inbound.ToString(), RouteDirectionId = ++i });
            routeDirections.Add(new RouteDirection { Name = Direction.Outbound.ToString(), RouteDirectionId = ++i });
            routeDirections.Add(new RouteDirection { Name = Direction.Unknown.ToString(), RouteDirectionId = ++i });
            return routeDirections;
        }

        private static void SetDirection(PTNetwork ptNetwork)
        {
            foreach (var item in ptNetwork.RouteHeaders)
            {
                // RouteDirectionId is read here as a Direction value and replaced by the id of the
                // RouteDirection with the matching name, compared case-insensitively. Any value
                // other than Inbound or Outbound maps to Unknown.
                var direction = (Direction)item.RouteDirectionId;
                switch (direction)
                {
                    case Direction.Inbound:
                    {
                        item.RouteDirectionId = ptNetwork.RouteDirections.First(x => x.Name.ToLower() == Direction.Inbound.ToString().ToLower()).RouteDirectionId;
                        break;
                    }
                    case Direction.Outbound:
                    {
                        item.RouteDirectionId = ptNetwork.RouteDirections.First(x => x.Name.ToLower() == Direction.Outbound.ToString().ToLower()).RouteDirectionId;
                        break;
                    }
                    default:
                    {
                        item.RouteDirectionId = ptNetwork.RouteDirections.First(x => x.Name.ToLower() == Direction.Unknown.ToString().ToLower()).RouteDirectionId;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies each trip header's vehicle type onto its trip times, joined by TripHeaderId; a
        /// header with no times gets an empty lookup group and changes nothing.
        /// </summary>
        private static void UpdateTripTimeVehicleTypes(PTNetwork ptNetwork)
        {
            var tripHeaders = ptNetwork.TripHeaders;
            var tripTimes = ptNetwork.TripTimes.ToLookup(x => x.TripHeaderId, z => z);
            foreach (var tripHeader in tripHeaders)
            {
                foreach (var tripTime in tripTimes[tripHeader.TripHeaderId])
                {
                    tripTime.VehicleType = tripHeader.VehicleType;
                }
            }
        }

        /// <summary>
        /// Classic fare files take precedence: fare_leg_rules are read only when the feed has
        /// neither fare attributes nor fare rules, and only one reader is ever used.
        /// </summary>
        private IGTFSFareReader GetGTFSFareReader(IGTFSFeed gtfsFeed)
        {
            if (gtfsFeed.FareAttributes.Any() || gtfsFeed.FareRules.Any()) return new GTFSFareReader(GTFSReaderData);
            if (gtfsFeed.FareLegRules.Any()) return new GTFSFareV2Reader(GTFSReaderData);
            return null;
        }
    }
}
