/*
 * Builds one contract Service per GTFS route in the feed, keeping feed order. The number is the
 * route short name, or the route id when the short name is empty. The service id comes from
 * GTFSRouteIdIndex, the vehicle type from VehicleTypeMapper, and the operator legal name from the
 * agency name table.
 */
using Privora.IO.Contract.CIF.Lite;
using GTFS.Entities;
using Route = GTFS.Entities.Route;
using System.Collections.Generic;
using System.Linq;
using LogType = Privora.IO.Contract.CIF.Lite.LogType;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    public class GTFSServiceReader : GTFSReaderBase
    {
        public GTFSServiceReader(GTFSReaderData gtfsReaderData) : base(gtfsReaderData)
        {
        }

        public List<Service> ReadServices()
        {
            return GtfsFeed.Routes.Select(route =>
            {
                var serviceNumber = string.IsNullOrEmpty(route.ShortName) ? route.Id : route.ShortName;
                var vehicleType = VehicleType.None;

                if (GTFSReaderData.VehicleTypeMapper.ContainsKey(route.Type))
                {
                    vehicleType = GTFSReaderData.VehicleTypeMapper[route.Type];
                }
                else
                {
                    // Unmapped route types are logged as a warning instead of aborting the import;
                    // the service becomes VehicleType.None and is suspended.
                    GTFSReaderData.ImportExceptions.Add(new ImportException(LogType.ServiceException, $"Unsupported RouteType ({route.Type}) found"));
                }

                var service = new Service
                {
                    ImportedDate = System.DateTime.Now,
                    LastUpdatedDate = System.DateTime.Now,
                    Notes = route.LongName,
                    Number = serviceNumber,
                    OperatorId = route.AgencyId,
                    OperatorLegalName = ReadAgencyId(route),
                    ServiceId = GTFSReaderData.GTFSRouteIdIndex[route.Id],
                    VehicleType = vehicleType,
                    Suspend = vehicleType == VehicleType.None
                };

                return service;
            }).ToList();
        }

        /// <summary>
        /// Returns the agency name, or an empty string when the route has no agency id or the id is
        /// not in AgencyNames. The null check comes first so a null agency id never reaches the
        /// lookup.
        /// </summary>
        private string ReadAgencyId(Route route)
        {
            if (route.AgencyId != null && GTFSReaderData.AgencyNames.ContainsKey(route.AgencyId))
                return GTFSReaderData.AgencyNames[route.AgencyId];

            return string.Empty;
        }
    }
}
