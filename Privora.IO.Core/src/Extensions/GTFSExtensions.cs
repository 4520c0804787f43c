/*
 * Helpers for writing GTFS feeds as zip archives and for converting between the program's vehicle
 * types, times of day and GTFS extended route types. Write stages the feed in a fresh temp
 * directory, then CompressAndRemoveDirectory zips that directory's files and deletes it. The two
 * route-type mappings are not inverses: several vehicle types share one route type, and many route
 * types collapse onto one vehicle type.
 */
using System;
using System.IO;
using Privora.IO.Contract;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Contract.Interfaces.Zip;
using GTFS;
using GTFS.Entities;
using GTFS.Entities.Enumerations;
using VehicleType = Privora.IO.Contract.CIF.Lite.VehicleType;

namespace Privora.IO.Core.Extensions
{
    public static class GTFSExtensions
    {
        public static void Write<T>(this GTFSWriter writer, T feed, string zipPath, IZipService zipService) where T : IGTFSFeed, new()
        {
            // GetRandomFileName only returns a name, so the directory must be created here before
            // the feed is written into it.
            string tmpFileDestination = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tmpFileDestination);
            writer.Write(tmpFileDestination, feed);
            CompressAndRemoveDirectory(tmpFileDestination, zipPath, zipService);
        }

        public static void CompressAndRemoveDirectory(this string dir, string zipPath, IZipService zipService)
        {
            // GetFiles is not recursive, so only files directly inside dir go into the archive.
            var data = Directory.GetFiles(dir);
            zipService.Compress(data, zipPath, 5, null);
            // Deletion runs only after Compress returns, and it removes the directory with
            // everything in it.
            Directory.Delete(dir, true);
        }


        public static int ToPTTime(this TimeOfDay tod)
        {
            // Packs hours and minutes into one HHMM-style number and drops the seconds: 14:35:50
            // gives 1435, and 9:05 gives 905.
            return tod.Hours * 100 + tod.Minutes;

        }

        public static RouteTypeExtended ToRouteTypeDefault(this VehicleType vehicleType)
        {
            // VehicleType values without an arm throw ArgumentException. Unknown and WorkAccount
            // return -1, which is outside the GTFS route type codes. Bus and GuidedBusway both
            // become Bus, so converting back with ToVehicleTypeDefault cannot recover
            // GuidedBusway.
            return vehicleType switch
            {
                VehicleType.Bus => RouteTypeExtended.Bus,
                VehicleType.GuidedBusway => RouteTypeExtended.Bus,
                VehicleType.Coach => RouteTypeExtended.AllCoachServices,
                VehicleType.Tram => RouteTypeExtended.Tram,
                VehicleType.NationalRail => RouteTypeExtended.Rail,
                VehicleType.LightRail => RouteTypeExtended.SuburbanRailway,
                VehicleType.Tube => RouteTypeExtended.UndergroundService,
                VehicleType.Ferry => RouteTypeExtended.Ferry,
                VehicleType.Plane => RouteTypeExtended.AirService,
                VehicleType.CableCar => RouteTypeExtended.CableTram,
                VehicleType.Metro => RouteTypeExtended.SubwayMetro,
                VehicleType.Taxi => RouteTypeExtended.TaxiService,
                VehicleType.Hyperloop => RouteTypeExtended.HighSpeedRailService,

                //Work Accounts, however this vehicle type does not exist in GTFS, so we are removing this trip/account..
                VehicleType.Unknown => (RouteTypeExtended)(-1),
                VehicleType.WorkAccount => (RouteTypeExtended)(-1),
                _ => throw new ArgumentException($"Unknown VehicleType {vehicleType} encountered.")
            };
        }

        //https://developers.google.com/transit/gtfs/reference/extended-route-types#route_type_values_and_formats_gtfsroute_type
        public static VehicleType ToVehicleTypeDefault(this RouteTypeExtended routeType)
        {
            // Integer division gives the hundreds class of an extended route code, which is used
            // only when no explicit arm below matches. For example, 204 gives 2 and maps to Coach,
            // and 1100 gives 11 and maps to Plane.
            int routeClass = (int)routeType / 100;
            // The basic GTFS route types are all below 100, so their class is 0 and they need
            // explicit arms here. A basic type with no arm, or the -1 from ToRouteTypeDefault (-1
            // / 100 is 0), falls through to Unknown.
            return routeType switch
            {
                RouteTypeExtended.Bus => VehicleType.Bus,
                RouteTypeExtended.Tram => VehicleType.Tram,
                RouteTypeExtended.Rail => VehicleType.NationalRail,
                RouteTypeExtended.LongDistanceTrains => VehicleType.NationalRail,
                RouteTypeExtended.SuburbanRailway => VehicleType.LightRail,
                RouteTypeExtended.SubwayMetro => VehicleType.Metro,
                RouteTypeExtended.Ferry => VehicleType.Ferry,
                RouteTypeExtended.AirService => VehicleType.Plane,
                RouteTypeExtended.CableTram => VehicleType.CableCar,
                RouteTypeExtended.AerialLift => VehicleType.CableCar,
                RouteTypeExtended.Funicular => VehicleType.CableCar,
                RouteTypeExtended.Trolleybus => VehicleType.Bus,
                RouteTypeExtended.Underground => VehicleType.Metro,
                RouteTypeExtended.UndergroundService => VehicleType.Tube,
                RouteTypeExtended.MetroService => VehicleType.Metro,
                RouteTypeExtended.Metro => VehicleType.Metro,
                RouteTypeExtended.CableCar => VehicleType.CableCar,
                RouteTypeExtended.Monorail => VehicleType.LightRail,
                RouteTypeExtended.MonorailService => VehicleType.LightRail,
                RouteTypeExtended.ShareTaxiService => VehicleType.Taxi,
                _ => routeClass switch
                {
                    1 => VehicleType.NationalRail,
                    2 => VehicleType.Coach,
                    3 => VehicleType.LightRail,
                    4 => VehicleType.LightRail,
                    5 => VehicleType.Metro,
                    6 => VehicleType.LightRail,
                    7 => VehicleType.Bus,
                    8 => VehicleType.Bus,
                    9 => VehicleType.Tram,
                    10 => VehicleType.Ferry,
                    11 => VehicleType.Plane,
                    12 => VehicleType.Ferry,
                    13 => VehicleType.CableCar,
                    14 => VehicleType.CableCar,
                    15 => VehicleType.Taxi,
                    _ => VehicleType.Unknown,
                },
            };

        }

    }
}
