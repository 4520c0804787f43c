/*
 * Converts a network into a GTFSFeed. The constructors create one writer data object that every
 * writer shares, and they can also take a fare writer, which sets the fare type. Convert runs the
 * writers in a fixed order, because later writers read maps that earlier ones store in the writer
 * data. Routes come before trips, and stops before stop times. Cancellation is checked only
 * between these groups, and fares are added last.
 */
using System;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Core.Helper.PTNetworkToGTFS.Contracts;
using GTFS;
using GTFS.Entities.Enumerations;
using PointMap;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GTFS.Entities;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS
{
    public class PtNetworkToGTFSConverter
    {
        private readonly GTFSAgencyWriter _agencyWriter;
        private readonly GTFSCalendarWriter _calendarWriter;
        private readonly GTFSRouteWriter _routeWriter;
        private readonly GTFSStopTimeWriter _stopTimeWriter;
        private readonly GTFSStopWriter _stopWriter;
        private readonly GTFSTripWriter _tripWriter;
        private readonly IGTFSFareV1Writer _fareV1Writer;
        private readonly IGTFSFareV2Writer _fareV2Writer;
        private readonly GTFSWriterData _writerData;
        private readonly GTFSFareTypeEnum _fareType;



        public PtNetworkToGTFSConverter(PTNetwork ptNetwork,
            IDictionary<VehicleType, RouteTypeExtended> vehicleTypeMapper)
        {
            _writerData = new GTFSWriterData(ptNetwork);

            // Add default TripHeaderCodes
            var index = 0;
            // Trip headers without a code get Code1, Code2 and so on, changing the network passed
            // in. The trip writer keys dictionaries by code, and a null key would throw.
            ptNetwork.TripHeaders.Where(x => string.IsNullOrEmpty(x.Code)).ToList()
                .ForEach(x => x.Code = $"Code{++index}");

            _stopTimeWriter = new GTFSStopTimeWriter(_writerData);
            _routeWriter = new GTFSRouteWriter(_writerData, vehicleTypeMapper);
            _stopWriter = new GTFSStopWriter(_writerData);
            _tripWriter = new GTFSTripWriter(_writerData);
            _calendarWriter = new GTFSCalendarWriter(_writerData);
            _agencyWriter = new GTFSAgencyWriter(_writerData);
            _fareType = GTFSFareTypeEnum.None;
        }


        /// <summary>
        /// Runs the fare-less constructor first, then sets FareV1, which also makes WriteStops fill
        /// zone ids.
        /// </summary>
        public PtNetworkToGTFSConverter(PTNetwork ptNetwork, IGTFSFareV1Writer gtfsFareV1Writer, IDictionary<VehicleType,
            RouteTypeExtended> vehicleTypeMapper) : this(ptNetwork, vehicleTypeMapper)
        {
            _fareV1Writer = gtfsFareV1Writer;
            _fareType = GTFSFareTypeEnum.FareV1;
        }

        /// <summary>
        /// Same as above but for FareV2, so stops carry the area ids that WriteFareV2 turns into
        /// areas.
        /// </summary>
        public PtNetworkToGTFSConverter(PTNetwork ptNetwork, IGTFSFareV2Writer gtfsFareV2Writer, IDictionary<VehicleType,
            RouteTypeExtended> vehicleTypeMapper) : this(ptNetwork, vehicleTypeMapper)
        {
            _fareV2Writer = gtfsFareV2Writer;
            _fareType = GTFSFareTypeEnum.FareV2;
        }

        public GTFSFeed Convert(CancellationToken cancellationToken = default)
        {
            var gtfsFeed = new GTFSFeed();

            _calendarWriter.WriteCalendars().ToList().ForEach(x => gtfsFeed.Calendars.Add(x));
            _routeWriter.WriteRoutes().ToList().ForEach(x => gtfsFeed.Routes.Add(x));
            _tripWriter.WriteTrips().ToList().ForEach(x => gtfsFeed.Trips.Add(x));

            cancellationToken.ThrowIfCancellationRequested();

            // Must come before the stop-time writer, which looks up the stop codes this call
            // stores.
            _stopWriter.WriteStops(_fareType).ToList().ForEach(x => gtfsFeed.Stops.Add(x));
            _stopTimeWriter.WriteStopTimes().ToList().ForEach(x => gtfsFeed.StopTimes.Add(x));
            _agencyWriter.WriteAgencies().ToList().ForEach(x => gtfsFeed.Agencies.Add(x));

            cancellationToken.ThrowIfCancellationRequested();

            switch (_fareType)
            {
                case GTFSFareTypeEnum.FareV1:
                    WriteFareV1(gtfsFeed);
                    break;
                case GTFSFareTypeEnum.FareV2:
                    WriteFareV2(gtfsFeed);
                    break;
                case GTFSFareTypeEnum.None:
                    // Ignore fares
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return gtfsFeed;
        }

        private void WriteFareV1(IGTFSFeed gtfsFeed)
        {
            // The fare writer gets the whole writer data, including the stop codes that now serve
            // as zone ids.
            var (fareAttributes, fareRules) = _fareV1Writer.GetFares(_writerData);

            fareAttributes.ToList().ForEach(f => gtfsFeed.FareAttributes.Add(f));
            fareRules.ToList().ForEach(f => gtfsFeed.FareRules.Add(f));
        }

        private void WriteFareV2(IGTFSFeed gtfsFeed)
        {
            // Runs after routes are in the feed, since it is given gtfsFeed.Routes.
            var (fareLegRules, fareProducts) =
                _fareV2Writer.GetFares(_writerData, gtfsFeed.Routes);

            fareLegRules.ToList().ForEach(f => gtfsFeed.FareLegRules.Add(f));
            fareProducts.ToList().ForEach(f => gtfsFeed.FareProducts.Add(f));
            // Adds one area per distinct AreaId, named after the first stop that carries it.
            gtfsFeed.Stops.DistinctBy(s => s.AreaId).ToList().ForEach(f => gtfsFeed.Areas.Add(
                new GTFS.Entities.FareV2.Areas
                {
                    AreaId = f.AreaId,
                    AreaName = f.Name
                }));
        }
    }
}
