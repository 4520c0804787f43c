/*
 * Builds PTI routes, route sections and route links from master vehicle journeys, all during
 * construction. Each journey becomes one route R{n} that points to one section RS{n}. Each link in
 * that section runs from a qualifying stop's previous location to its own location, with a
 * distance and a two-point track when both stops are known. Link numbering runs across all
 * journeys, so link ids stay unique in the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Contract.Model.TXC_PTI;
using PointMap.Geometry;

namespace Privora.IO.Core.Helper.CIFToTXCPTI
{
    public class TXCPTIRouteConverter
    {
        private readonly QsVehicleJourney[]             _masterJourneys;
        /// <summary>
        /// Stops keyed by location code; they supply easting/northing for distances and lat/lon for
        /// track points.
        /// </summary>
        private readonly Dictionary<string, NaPTANStop> _stopsInCifFile;
        public readonly  List<RouteSectionPTI>          RouteSections;
        /// <summary>
        /// Keyed by journey Id; RouteSections holds the matching sections in journey order.
        /// </summary>
        public readonly  Dictionary<int, RoutePTI>      Routes;

        public TXCPTIRouteConverter(QsVehicleJourney[] masterJourneys, Dictionary<string, NaPTANStop> stopsInCifFile,
            CiftoTXCConvertProgress progress)
        {
            _masterJourneys = masterJourneys;
            _stopsInCifFile = stopsInCifFile;
            RouteSections = new List<RouteSectionPTI>();
            Routes = new Dictionary<int, RoutePTI>();
            // Runs the whole conversion here, so Routes and RouteSections are complete once the
            // constructor returns; progress must not be null.
            CreateRoutes(progress);
        }

        public RouteLinkPTI CreateRouteLink(int index, BaseQSStop stop)
        {
            // Rebuilt from the whole stop dictionary on every call.
            Dictionary<string, PrivoraPoint> points = _stopsInCifFile.ToDictionary(d => d.Key, d => new PrivoraPoint(d.Value.Easting, d.Value.Northing));
            var routeLink_PTI = new RouteLinkPTI
            {
                Id = $"RL{index}",
                CreationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime(),
                RevisionNumber = "1",
                ModificationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime(),
                Modification = "new",
                Froms = new List<From>
                {
                    new From
                    {
                        StopPointRef = stop.PrivStopLocation
                    }
                },
                Tos = new List<To>
                {
                    new To
                    {
                        StopPointRef = stop.Location
                    }
                }
            };
            // Distance and Track stay unset unless both ends are in the stop dictionary; Distance
            // is rounded to a whole number using Math.Round's default to-even midpoint rule.
            if (points.ContainsKey(stop.PrivStopLocation) && points.ContainsKey(stop.Location))
            {
                // A copy, so incrementing it for the second point leaves index untouched; for
                // index 5 the points are RL5_L5 and RL5_L6.
                int index1 = index;
                routeLink_PTI.Distance = Math.Round(points[stop.PrivStopLocation].Distance(points[stop.Location]), 0).ToString();
                    routeLink_PTI.Track = new TrackPTI
                {
                    Mapping = new List<TrackLocation>
                    {
                        new TrackLocation
                        {
                            Id = $"RL{index}_L{index1}",
                            Longitude = _stopsInCifFile[stop.PrivStopLocation].Lon,
                            Latitude = _stopsInCifFile[stop.PrivStopLocation].Lat
                        },
                        new TrackLocation
                        {
                            Id = $"RL{index}_L{++index1}",
                            Longitude = _stopsInCifFile[stop.Location].Lon,
                            Latitude = _stopsInCifFile[stop.Location].Lat
                        }
                    }
                };
                }
            return routeLink_PTI;
        }

        public void CreateRoutes(CiftoTXCConvertProgress progress)
        {
            int schedule = 0;
            int rlIndex = 0;
            progress.Stage = CiftoTXCConvertStage.RouteLinks;
            foreach (QsVehicleJourney schedualJp in _masterJourneys)
            {
                var routeSectionLinks = new List<RouteLinkPTI>();

                schedule++;
                // Stops that already carry a JourneyPatternSectionLinksRef, and QOLine entries,
                // get no link.
                foreach (BaseQSStop stop in schedualJp.Stops.Where(s =>
                    string.IsNullOrEmpty(s.JourneyPatternSectionLinksRef) && !(s is QOLine)))
                {
                    rlIndex++;
                    routeSectionLinks.Add(CreateRouteLink(rlIndex, stop));
                }

                RouteSectionPTI routeSection = new RouteSectionPTI
                {
                    Id = $"RS{schedule}",
                    RouteLinks = routeSectionLinks
                };

                // Dictionary.Add throws if two master journeys share an Id. The private code joins
                // the header's operator with the route number, so operator X on schedule 3 gives
                // X-R3.
                Routes.Add(schedualJp.Id, new RoutePTI
                {
                    Id = $"R{schedule}",
                    CreationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime(),
                    RevisionNumber = "1",
                    ModificationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime(),
                    Modification = "new",
                    PrivateCode = $"{schedualJp.Header.Operator}-R{schedule}",
                    RouteSectionRefs = new List<RouteSectionRef>
                    {
                        new RouteSectionRef
                        {
                            Value = routeSection.Id
                        }
                    }
                });

                RouteSections.Add(routeSection);
            }
        }
    }
}
