/*
 * Turns the network's stops into GTFS stops and fixes the code each stop is exported under.
 * WriteStops first rewrites the codes and stores the StopId-to-code map in the shared writer data,
 * which GTFSStopTimeWriter reads later. The returned sequence is lazy. Once enumerated, it uses
 * the rewritten codes as stop ids and, depending on the fare version, as zone or area ids.
 */
using Privora.IO.Core.Helper.PTNetworkToGTFS.Contracts;
using GTFS.Entities;
using PointMap.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS
{
    public class GTFSStopWriter : GTFSWriterBase
    {
        public GTFSStopWriter(GTFSWriterData gtfsWriterData) : base(gtfsWriterData)
        {
        }




        public IEnumerable<Stop> WriteStops(GTFSFareTypeEnum fareVersion = GTFSFareTypeEnum.None)
        {

            var iSpitfireStop = SpitfirePTNetwork.Stops;

            // Assigning each stop a unique stop code
            GTFSWriterData.StopIdStopCode = GetStopIdStopCodeDictionary();

            return iSpitfireStop.Select(x =>
            {
                var stop = new Stop
                {
                    Name = x.Name,
                    Longitude = ((PrivoraPoint)x).XCoord,
                    Latitude = ((PrivoraPoint)x).YCoord,
                    Id = x.Code,
                };

                // FareV1 puts the code in the zone id and FareV2 puts it in the area id.
                // PtNetworkToGTFSConverter later builds its fare areas from those area ids.
                switch (fareVersion)
                {
                    case GTFSFareTypeEnum.FareV1:
                        stop.Zone = x.Code;
                        break;
                    case GTFSFareTypeEnum.FareV2:
                        stop.AreaId = x.Code;
                        break;
                    case GTFSFareTypeEnum.None:
                        // Ignore fares
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(fareVersion), fareVersion, null);
                }

                return stop;
            });
        }

        /// <summary>
        /// Rewrites Code on the network's own stop objects, so every later reader of
        /// SpitfirePTNetwork.Stops sees the new codes.
        /// </summary>
        private Dictionary<int, string> GetStopIdStopCodeDictionary()
        {
            // Two Spitfire stops can share the same stop code (opposite sides of a highway,
            // for example). In those cases, make up new stop codes.

            var stopCodeOccurencesDictionary = new Dictionary<string, int>();
            var stopIdStopCodeDictionary = new Dictionary<int, string>();

            foreach (var stop in SpitfirePTNetwork.Stops)
            {
                if (string.IsNullOrEmpty(stop.Code))
                {
                    // A missing or empty code becomes a fresh GUID string.
                    stop.Code = Guid.NewGuid().ToString();
                }

                if (stopCodeOccurencesDictionary.ContainsKey(stop.Code))
                {
                    // Repeats get a suffix from a per-code counter, so codes X, X, X become X,
                    // X_0, X_1.
                    stop.Code += $"_{stopCodeOccurencesDictionary[stop.Code]++}";
                }
                else
                {
                    stopCodeOccurencesDictionary.Add(stop.Code, 0);
                }

                // Add throws if two stops share a StopId.
                stopIdStopCodeDictionary.Add(stop.StopId, stop.Code);
            }


            return stopIdStopCodeDictionary;
        }
    }
}
