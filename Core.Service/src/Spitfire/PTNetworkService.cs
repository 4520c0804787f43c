/*
 * Reads one public transport network's records from the database context and turns them into
 * contract objects for export: services, trip headers, trip times, route stops and stops. Each
 * reader filters by the network id. Where a record has linked assistance, facility or equipment
 * data, the reader loads that data once into a dictionary and attaches it by key. The service and
 * trip header readers are lazy iterators, so their queries run only when the caller enumerates
 * them, and the context must still be open then. After loading, DRT routes get stops made from
 * their drop-off points, and an extent helper bounds a set of points.
 */
using Autofac;
using AutoMapper;
using Privora.IO.Contract;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Contract.Formatter.PublicTransport;
using Privora.IO.Contract.Formatter.PublicTransport.CIF;
using Privora.IO.Contract.Formatter.PublicTransport.GTFS;
using Privora.IO.Contract.Formatter.PublicTransport.KML;
using Privora.IO.Contract.Formatter.PublicTransport.TransXChange;
using Privora.IO.Contract.Formatter.PublicTransport.XmlSerializable;
using Privora.IO.Contract.PTMirror;
using Privora.IO.Core.Extensions;
using Core.Common;
using Core.Common.Extensions;
using Core.Common.Helpers;
using Core.Common.Model;
using Core.Contract.Data;
using Core.Contract.Factories;
using Core.Contract.Factories.Spitfire;
using Core.Contract.Interfaces.Spitfire;
using Core.Service.Factories.CifGeneratorFactories;
using Core.Service.SaveGenerators.PTMirror;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GARLELIO.Data.Sql.Helpers.SchemaOperations.TDBSchema.V1.Model;
using GARLELIOEntities = GARLELIO.Services.Data.Entities;
using ThinkGeo.Core;
using Privora.IO.Contract.Formatter.PublicTransport.ATCO;
using Common.Helpers.PublicTransport;
using GARLELIO.General.Enumerations;
using PTNetwork = Privora.IO.Contract.CIF.Lite.PTNetwork;
using AssistanceService = Privora.IO.Contract.CIF.Lite.AssistanceService;
using AccessVehicleEquipment = Privora.IO.Contract.CIF.Lite.AccessVehicleEquipment;
using VehicleType = Privora.IO.Contract.CIF.Lite.VehicleType;
using VehiclePassengerInfoEquipment = Privora.IO.Contract.CIF.Lite.VehiclePassengerInfoEquipment;
using WheelchairVehicleEquipment = Privora.IO.Contract.CIF.Lite.WheelchairVehicleEquipment;

namespace Core.Service.Spitfire
{
    public partial class PTNetworkService : HeaderedBaseService, IPTNetworkService
    {
        #region Private Methods
        /// <summary>
        /// Gets the services for Privora ServiceContent
        /// </summary>
        private IEnumerable<Privora.IO.Contract.CIF.Lite.BaseService> GetServices(ITRACCDbContext spitfireContext, int ptNetworkId, IEnumerable<int> serviceIds)
        {
            // Services are read without change tracking and filtered to the requested ids; every
            // later lookup in this method is keyed off these rows.
            var services = spitfireContext.Services.AsNoTracking().Where(s => s.PTNetworkId == ptNetworkId && serviceIds.Contains(s.ServiceId))
                        .ToArray();

            // Keyed by ServiceId, so ToDictionary throws if the network has two assistance rows
            // for one service; a service with no row later gets null.
            var assistanceService = spitfireContext.ServiceAssistanceServices
                                          .Where(s => s.PTNetworkId == ptNetworkId)
                                          .ToDictionary(s => s.ServiceId, Mapper.Map<GARLELIOEntities.ServiceAssistanceService, AssistanceService>);

            var serviceFacilitySet = spitfireContext.ServiceServiceFacilitySets
                                          .Where(s => s.PTNetworkId == ptNetworkId)
                                          .ToDictionary(s => s.ServiceId, Mapper.Map<GARLELIOEntities.ServiceServiceFacilitySet, ServiceFacilitySet>);

            // Equipment tables are keyed by their own Id rather than ServiceId, because each
            // service points at an equipment row through a nullable foreign key.
            var accessVehicleEquipment = spitfireContext.AccessVehicleEquipments
                .Where(s => s.PTNetworkId == ptNetworkId)
                .ToDictionary(s => s.Id, Mapper.Map<GARLELIOEntities.AccessVehicleEquipment, AccessVehicleEquipment>)
                ?? throw new ArgumentNullException(@"spitfireContext.AccessVehicleEquipments
                .Where(s => s.PTNetworkId == ptNetworkId)
                .ToDictionary(s => s.Id, Mapper.Map<GARLELIOEntities.AccessVehicleEquipment, AccessVehicleEquipment>)");


            var vehiclePassengerInfoEquipment = spitfireContext.VehiclePassengerInfoEquipments
                .Where(s => s.PTNetworkId == ptNetworkId)
                .ToDictionary(s => s.Id, Mapper.Map<GARLELIOEntities.VehiclePassengerInfoEquipment, VehiclePassengerInfoEquipment>);

            var wheelchairVehicleEquipment = spitfireContext.WheelchairVehicleEquipments
                .Where(s => s.PTNetworkId == ptNetworkId)
                .ToDictionary(s => s.Id, Mapper.Map<GARLELIOEntities.WheelchairVehicleEquipment, WheelchairVehicleEquipment>);

            foreach (var service in services)
            {
                // AutoMapper builds the contract service; the loop then fills in the nested parts
                // that are not simple column copies.
                var serv = Mapper.Map<GARLELIOEntities.Service, Privora.IO.Contract.CIF.Lite.Service>(service);

                // A service with a null bookings collection keeps a null list rather than an empty
                // one.
                serv.OperatorAccessibilityBookings = service.OperatorAccessibilityBookings?.Select(oab =>
                {
                    var booking = Mapper.Map<GARLELIOEntities.AccessibilityBooking, OperatorAccessibilityBooking>(oab);
                    // The flat telephone column is wrapped in the nested contact object that the
                    // contract type expects.
                    booking.ContactTelephoneNumber = new ContactTelephoneNumber { TelNationalNumber = oab.TelNationalNumber };
                    return booking;
                }).ToList();

                serv.AssistanceService = assistanceService.ContainsKey(service.ServiceId)
                    ? assistanceService[service.ServiceId]
                    : null;

                serv.ServiceFacilitySet = serviceFacilitySet.ContainsKey(service.ServiceId)
                    ? serviceFacilitySet[service.ServiceId]
                    : null;

                // Equipment is attached only when the service has an id and that id exists in this
                // network's equipment rows; otherwise it is null.
                serv.AccessVehicleEquipment = service.AccessVehicleEquipmentId.HasValue && accessVehicleEquipment.ContainsKey(service.AccessVehicleEquipmentId.Value)
                    ? accessVehicleEquipment[service.AccessVehicleEquipmentId.Value]
                    : null;

                serv.VehiclePassengerInfoEquipment = service.VehiclePassengerInfoEquipmentId.HasValue && vehiclePassengerInfoEquipment.ContainsKey(service.VehiclePassengerInfoEquipmentId.Value)
                    ? vehiclePassengerInfoEquipment[service.VehiclePassengerInfoEquipmentId.Value]
                    : null;

                serv.WheelchairVehicleEquipment = service.WheelchairVehicleEquipmentId.HasValue && wheelchairVehicleEquipment.ContainsKey(service.WheelchairVehicleEquipmentId.Value)
                    ? wheelchairVehicleEquipment[service.WheelchairVehicleEquipmentId.Value]
                    : null;

                // Each service is yielded as it is built, so all six queries above run on first
                // enumeration, not when the method is called.
                yield return serv;
            }
        }
        /// <summary>
        /// Gets the trips for Privora TripContent
        /// </summary>
        private IEnumerable<TripHeader> GetTripHeaders(ITRACCDbContext spitfireContext, int ptNetworkId, HashSet<int> routeHeaderIds)
        {
            // Only trip headers on the given route headers that have at least one trip time are
            // kept, so a trip with no times is never exported.
            var tripHeaders = spitfireContext.TripHeaders.Where(r => r.PTNetworkId == ptNetworkId && routeHeaderIds.Contains(r.RouteHeaderId.Value) && r.TripTimes.Any()).ToList();

            var assistanceService = spitfireContext.TripHeaderAssistanceServices
                                          .Where(t => t.PTNetworkId == ptNetworkId)
                                          .ToDictionary(t => t.TripHeaderId, Mapper.Map<GARLELIOEntities.TripHeaderAssistanceService, AssistanceService>);

            var serviceFacilitySet = spitfireContext.TripHeaderServiceFacilitySets
                                          .Where(t => t.PTNetworkId == ptNetworkId)
                                          .ToDictionary(t => t.TripHeaderId, Mapper.Map<GARLELIOEntities.TripHeaderServiceFacilitySet, ServiceFacilitySet>);

            // Each header is mapped first, and the assistance and facility lookups then use the
            // mapped TripHeaderId.
            foreach (var trip in tripHeaders.Select(Mapper.Map<GARLELIOEntities.TripHeader, TripHeader>))
            {
                trip.AssistanceService = assistanceService.ContainsKey(trip.TripHeaderId)
                    ? assistanceService[trip.TripHeaderId]
                    : null;

                trip.ServiceFacilitySet = serviceFacilitySet.ContainsKey(trip.TripHeaderId)
                    ? serviceFacilitySet[trip.TripHeaderId]
                    : null;

                yield return trip;
            }
        }

        /// <summary>
        /// Gets the tripTimes for Privora TripTimes
        /// </summary>
        private List<TripTime> GetTripTimes(ITRACCDbContext spitfireContext, int ptNetworkId)
        {
            // The projection runs in the database and takes the vehicle type from the service of
            // the trip's route. The result is ordered by TripTimeId, so callers get times in id
            // order for the whole network.
            return spitfireContext.TripTimes.Where(r => r.PTNetworkId == ptNetworkId)
                .Include(x => x.TripHeader.RouteHeader.Service)
                .OrderBy(x => x.TripTimeId)
                .AsNoTracking()
                .Select(x => new TripTime
                {
                    PTNetworkId = x.PTNetworkId,
                    TripHeaderId = x.TripHeaderId.Value,
                    TripTimeId = x.TripTimeId,
                    StopId = x.StopId.Value,
                    ArrivalTime = x.ArrivalTime.Value,
                    DepartureTime = x.DepartureTime.Value,
                    VehicleType = (VehicleType)x.TripHeader.RouteHeader.Service.VehicleType
                })
                .ToList();
        }

        /// <summary>
        /// Gets the routeStops for Privora RouteStop
        /// </summary>
        private List<RouteStop> GetRouteStops(ITRACCDbContext spitfireContext, int ptNetworkId, HashSet<int> routeHeaderIds)
        {
            // AsEnumerable moves the work into memory before the AutoMapper call, because that
            // call cannot be translated into SQL.
            return spitfireContext.RouteStops
                .AsNoTracking()
                .Where(s => s.PTNetworkId == ptNetworkId && routeHeaderIds.Contains(s.RouteHeaderId.Value))
                .AsEnumerable()
                .Select(Mapper.Map<GARLELIOEntities.RouteStop, RouteStop>)
                .ToList();
        }
        /// <summary>
        /// Gets the stops for Privora Stop
        /// </summary>
        private List<Stop> GetStops(ITRACCDbContext spitfireContext, int ptNetworkId)
        {
            var stops = spitfireContext.Stops
                .AsNoTracking()
                .Where(s => s.PTNetworkId == ptNetworkId)
                .AsEnumerable()
                .Select(Mapper.Map<GARLELIOEntities.Stop, Stop>)
                .ToList();

            //forcefully set stop name and town to null if empty
            foreach (var stop in stops)
            {
                // An empty name becomes null, so a stop with Name "" is written the same way as a
                // stop with no name at all.
                stop.Name = string.IsNullOrEmpty(stop.Name) ? null : stop.Name;
                stop.Town = string.IsNullOrEmpty(stop.Town) ? null : stop.Town;
            }

            return stops;
        }

        /// <summary>
        /// Assigns Stop Id to DRTRoute dropoff pointlocation. Also update the Code for these stops to include route id information 
        /// </summary>
        private static void InitiateDRTStops(PTNetwork network, CancellationToken cancellationToken = default(CancellationToken))
        {
            // New DRT stop ids continue after the highest existing id. For example, with stops 1
            // to 40, the first DRT stop gets 41; with no stops the numbering starts at 1.
            var stopId = (network.Stops != null && network.Stops.Any()) ? network.Stops.Max(x => x.StopId) + 1 : 1;

            foreach (var route in network.Routes.OfType<DRTRoute>().WithCancellation(cancellationToken))
            {
                // The drop-off location is parsed from its string form by PointShape, and its X
                // and Y become the new stop's coordinates.
                var point = new PointShape(route.DropOffPointLocationString);
                // Each DRT route gets its own stop, coded with its route id, for example
                // "DRTRoute:7"; Id holds the route id too.
                network.Stops.Add(new DRTStop
                {
                    StopId = stopId,
                    Code = $"DRTRoute:{route.RouteId}",
                    XCoord = point.X,
                    YCoord = point.Y,
                    Id = route.RouteId
                });
                // The route is linked to its new stop, and the counter moves on so the next route
                // gets the next id.
                route.StopId = stopId;
                stopId++;
            }

            // The route list is replaced by the DRT routes that now have a stop, so any route that
            // is not a DRT route is no longer in network.Routes after this call.
            network.Routes = network.Routes
                .OfType<DRTRoute>()
                .Where(x => x.StopId != null)
                .Cast<BaseRoute>()
                .ToList();

            //Let stop that is assgined to different DRTRoutes know they belong to which drt route
            cancellationToken.ThrowIfCancellationRequested();
            // Routes are grouped by stop id so that a stop used by several DRT routes can be
            // marked with all of them.
            var groupStopId = network.Routes.OfType<DRTRoute>()
                .Where(x => x.StopId != null)
                .GroupBy(x => x.StopId)
                .Select(x => new { StopId = x.Key, RouteIds = x.Select(route => route.RouteId) });

            cancellationToken.ThrowIfCancellationRequested();
            // Only stops shared by more than one route are changed. For example, a stop used by
            // routes 7 and 9 with Code "DRTRoute:7" becomes "DRTRoute:7(DRTRoute: 7,9)". First
            // throws if the group's stop id is not in network.Stops.
            foreach (var group in groupStopId.WithCancellation(cancellationToken).Where(g => g.RouteIds.Count() > 1))
            {
                var stop = network.Stops.First(x => x.StopId == group.StopId);
                stop.Code += $"(DRTRoute: {string.Join(",", group.RouteIds)})";
            }

        }
        #endregion
        /// <inheritdoc />
        public RectangleShape CalculateExtent(IEnumerable<PointShape> stops)
        {
            // An empty input gives a fixed unit rectangle from 0 to 1 on both axes, rather than
            // asking the helper to bound nothing. The sequence is read twice, once here and once
            // by the helper.
            if (!stops.Any()) return new RectangleShape(0, 1, 1, 0);
            // The bounding box of all the given points comes from the ThinkGeo map utility.
            return MapUtil.GetBoundingBoxOfItems(stops);
        }
    }
}
