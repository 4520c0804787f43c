/*
 * Turns grouped CIF vehicle journeys from the options object into TransXChange Service records,
 * one for each distinct pair of route number and operator. For each pair, FillServices builds the
 * line, operating period, standard service, mode and description. SetStandardServices also writes
 * each master journey's JourneyPatternRef, which SetJourneyPatternInterchange reads later, so
 * interchanges are built only after every service exists. Descriptions come from QD lines first,
 * then ZS lines, then the stop dictionary.
 */
using Privora.IO.Contract;
using Privora.IO.Contract.Model;
using Privora.IO.Core.Helper.CIFToTXCPTI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper.CIFToTXC
{
    public class ServiceConverter
    {
        protected ITXCServiceOptions<TXCServiceOptions> _tXCServiceOptions;
        /// <summary>
        /// QD lines are searched first for a description, matched on both route number and
        /// operator; the one-argument constructor leaves this and _zsLines empty, so descriptions
        /// then come from stops.
        /// </summary>
        protected IReadOnlyList<QDLine> _qdLines;
        protected IReadOnlyList<ZSLine> _zsLines;

        public ServiceConverter(ITXCServiceOptions<TXCServiceOptions> tXCServiceOptions)
        : this(tXCServiceOptions, new List<QDLine>(), new List<ZSLine>())
        {

        }

        public ServiceConverter(ITXCServiceOptions<TXCServiceOptions> tXCServiceOptions,
                                IReadOnlyList<QDLine> qdLines,
                                IReadOnlyList<ZSLine> zsLines)
        {
            _tXCServiceOptions = tXCServiceOptions;
            _qdLines = qdLines;
            _zsLines = zsLines;
        }

        public List<Service> FillServices(Dictionary<string, NaPTANStop> stops, Dictionary<string, string> modeMapper)
        {
            List<Service> result = new List<Service>();

            // One representative journey per (RouteNumberId, Operator) pair; GroupBy keeps
            // first-appearance order, so services come out in the order their first journey
            // appears.
            foreach (QsVehicleJourney journey in _tXCServiceOptions.Journeys.GroupBy(qs => new { qs.Header.RouteNumberId, qs.Header.Operator }).Select(qs => qs.First()))
            {
                // With route 12 and operator AB, the codes become 12_AB, OId_AB and l_12_AB. The
                // operating period runs from the earliest start date to the latest end date among
                // all journeys of that pair, not just the representative one.
                Service service = new Service
                {
                    ServiceCode = journey.Header.RouteNumberId + "_" + journey.Header.Operator,
                    RegisteredOperatorRef = "OId_" + journey.Header.Operator,
                    Lines = new List<Line>
                    {
                        new Line
                        {
                            Id = "l_" + journey.Header.RouteNumberId + "_" + journey.Header.Operator,
                            LineName = journey.Header.RouteNumberId ?? ""
                        }
                    },
                    StopRequirements = new List<StopRequirement>
                    {
                        new StopRequirement
                        {
                            NoNewStopsRequired = string.Empty
                        }
                    },
                    OperatingPeriods = new List<DateRange> { new DateRange(_tXCServiceOptions.Journeys.Where(qs => qs.Header.RouteNumberId == journey.Header.RouteNumberId && qs.Header.Operator == journey.Header.Operator).Select(qs => qs.Header.StartDateOfOperation).Min(), _tXCServiceOptions.Journeys.Where(qs => qs.Header.RouteNumberId == journey.Header.RouteNumberId && qs.Header.Operator == journey.Header.Operator).Select(qs => qs.Header.EndDateOfOperation).Max()) },
                    StandardServices = SetStandardServices(journey, stops),
                    Mode = SetMode(modeMapper, journey.Header.VehicleType.ToLower()),
                    Description = CreateServiceDescription(journey, stops)
                };
                result.Add(service);
            }

            // Interchanges are built once every journey pattern reference has been assigned.
            foreach (Service service in result)
            {
                // Each service gets a freshly built list covering every QY line, not only those
                // touching its own journeys; the list is null when any QY line names a journey
                // missing from MasterJourneys.
                service.JourneyPatternInterchange = SetJourneyPatternInterchange();
            }

            return result;
        }

        public static HashSet<string> AllowedServiceModes()
        {
            return new HashSet<string> { "air", "bus", "coach", "ferry", "metro", "rail", "tram", "underground" };
        }

        /// <summary>
        /// Picks a description in priority order: a QD line matching route and operator, then a ZS
        /// line matching the service number alone, then a "begin - end" locality text from the
        /// longest master journey of the pair.
        /// </summary>
        private string CreateServiceDescription(QSGroup journey, IDictionary<string, NaPTANStop> stops)
        {
            string result = string.Empty;

            if (_qdLines.Any(q => q.RouteNumberId == journey.Header.RouteNumberId && q.Operator == journey.Header.Operator))
            {
                result = _qdLines.First(q => q.RouteNumberId == journey.Header.RouteNumberId && q.Operator == journey.Header.Operator).RouteDescription;
            }
            else if (_zsLines.Any(q => q.ServiceNumber == journey.Header.RouteNumberId))
            {
                result = _zsLines.First(q => q.ServiceNumber == journey.Header.RouteNumberId).Description;
            }
            else if (stops.Any())
            {
                // Longest master journey by StopsCount; Last throws if no master journey matches
                // the pair.
                QsVehicleJourney masterJourney = _tXCServiceOptions.MasterJourneys.Where(j => j.Header.RouteNumberId == journey.Header.RouteNumberId && j.Header.Operator == journey.Header.Operator).ToList().OrderBy(j => j.StopsCount).Last();

                // A stop code missing from the dictionary falls back to the dictionary's first
                // entry, or its last entry for the end stop.
                NaPTANStop beginStop = stops.ContainsKey(masterJourney.Stops.First().Location) ?
                        stops[masterJourney.Stops.First().Location] :
                        stops.First().Value;
                NaPTANStop endStop = stops.ContainsKey(masterJourney.Stops.Last().Location) ?
                        stops[masterJourney.Stops.Last().Location] :
                        stops.Last().Value;

                // These assignments change the shared NaPTANStop objects, so later readers of the
                // same dictionary see Unknown too.
                if (string.IsNullOrWhiteSpace(beginStop.NatGazLocality)) { beginStop.NatGazLocality = "Unknown"; }
                if (string.IsNullOrWhiteSpace(endStop.NatGazLocality)) { endStop.NatGazLocality = "Unknown"; }

                // A begin stop of Leeds with no parent and an end stop of Otley with parent
                // Wharfedale give "Leeds - Otley,Wharfedale", with no space after the comma.
                result = beginStop.NatGazLocality + (string.IsNullOrEmpty(beginStop.ParentLocality) ? string.Empty : ",") + beginStop.ParentLocality
                                + " - " + endStop.NatGazLocality + (string.IsNullOrEmpty(endStop.ParentLocality) ? string.Empty : ",") + endStop.ParentLocality;
            }

            return result;
        }

        /// <summary>
        /// Builds one interchange per QY line, numbered JI1, JI2 and so on in QY order, linking the
        /// patterns of the two referenced master journeys at the QY location with zero-minute walk
        /// times. If either journey is not found, the method returns null and drops interchanges
        /// already built.
        /// </summary>
        protected List<JourneyPatternInterchange> SetJourneyPatternInterchange()
        {
            List<JourneyPatternInterchange> journeyPatternInterchanges = new List<JourneyPatternInterchange>();

            foreach (QYLine line in _tXCServiceOptions.QyLines)
            {
                QsVehicleJourney inboundJourney = _tXCServiceOptions.MasterJourneys.FirstOrDefault(j => j.Header.JourneyIdentifier == line.JourneyIdentifier1);
                QsVehicleJourney outboundJourney = _tXCServiceOptions.MasterJourneys.FirstOrDefault(j => j.Header.JourneyIdentifier == line.JourneyIdentifier2);
                if (inboundJourney == null || outboundJourney == null)
                {
                    return null;
                }

                JourneyPatternInterchange journeyPatternInterchange = new JourneyPatternInterchange
                {
                    Id = $"JI{journeyPatternInterchanges.Count + 1}",
                    MinInterchangeTime = "PT0M",
                    MaxInterchangeTime = "PT0M",
                    TransferMode = "Walk",
                    InterchangeActivity = Extention.ToTXCAssociationType(line.AssociationType).ToString(),
                    InboundStopUsageRef = line.Location,
                    OutboundStopUsageRef = line.Location,
                    ValidityPeriod = new List<DateRange>() { new DateRange(line.FirstDateOfOperation, line.LastDateOfOperation) },
                    InboundJourneyPatternRef = inboundJourney.JourneyPatternRef,
                    OutboundJourneyPatternRef = outboundJourney.JourneyPatternRef
                };
                journeyPatternInterchanges.Add(journeyPatternInterchange);
            }

            return journeyPatternInterchanges;
        }

        /// <summary>
        /// Builds a single standard service from the pair's master journeys. Origin and destination
        /// come from the journey with the most stops, the last of any ties since OrderBy is stable,
        /// and each journey with stops becomes one pattern.
        /// </summary>
        private List<StandardService> SetStandardServices(QSGroup journey, IDictionary<string, NaPTANStop> stops)
        {
            List<QsVehicleJourney> reportQs;
            StandardService standardService = new StandardService
            {
                JourneyPatterns = new List<JourneyPattern>()
            };

            reportQs = _tXCServiceOptions.MasterJourneys.Where(j => j.Header.RouteNumberId == journey.Header.RouteNumberId && j.Header.Operator == journey.Header.Operator).ToList();

            try
            {
                QsVehicleJourney maxJourney = reportQs.OrderBy(j => j.StopsCount).Last();
                standardService.Origin = SetStop(stops, maxJourney.Stops[0].Location);
                standardService.Destination = SetStop(stops, maxJourney.Stops.Last().Location);

                foreach (QsVehicleJourney j in reportQs.Where(jj => jj.Stops.Any()))
                {
                    JourneyPattern journeyPattern = new JourneyPattern
                    {
                        Id = $"JP{j.Id}",
                        Direction = Extention.ToTXCDirection(j.Header.RouteDirection).ToString().ToLower(),
                        JourneyPatternSectionRefs = new List<JourneyPatternSectionRefs>()
                    };

                    // Distinct section refs in first-appearance order: stops tagged A, A, B, A
                    // yield A, B.
                    foreach (BaseQSStop stop in j.Stops.GroupBy(stop => new { stop.JourneyPatternSectionRef }).Select(stop => stop.First()))
                    {
                        journeyPattern.JourneyPatternSectionRefs.Add(new JourneyPatternSectionRefs { Value = stop.JourneyPatternSectionRef });
                    }

                    journeyPattern.DestinationDisplay = string.Empty;
                    if (_tXCServiceOptions.QlGroups.Any())
                    {
                        // The destination display is the full location of the first QL group whose
                        // L line sits at the journey's final stop, or empty if there is none.
                        QLGroup[] lastStop = _tXCServiceOptions.QlGroups.Where(ql => ql.LLine.Location == j.Stops.Last().Location).ToArray();
                        journeyPattern.DestinationDisplay = lastStop.Any() ? lastStop.First().LLine.FullLocation : string.Empty;
                    }

                    standardService.JourneyPatterns.Add(journeyPattern);
                    // Stored back on the master journey so SetJourneyPatternInterchange can
                    // resolve this pattern later.
                    j.JourneyPatternRef = journeyPattern.Id;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including Last throwing on an empty journey list, is rethrown with
                // the route and operator appended to the message.
                throw new Exception("[" + ex.Message + "][RouteNumberId: " + journey.Header.RouteNumberId + "][Operator: " + journey.Header.Operator + "]");
            }

            return new List<StandardService>()
            {
                standardService
            };
        }

        /// <summary>
        /// An unknown stop code is returned unchanged; otherwise the parent locality is preferred,
        /// then the NatGaz locality, then Unknown. NatGaz Otley with parent Wharfedale gives
        /// "Otley, Wharfedale"; an empty parent with NatGaz Leeds gives "Leeds".
        /// </summary>
        protected static string SetStop(IDictionary<string, NaPTANStop> stops, string stop)
        {
            if (stops.ContainsKey(stop) == false)
            {
                return stop;
            }

            NaPTANStop newStop = stops[stop];

            string locality = !string.IsNullOrEmpty(newStop.ParentLocality) ? newStop.ParentLocality :
                              !string.IsNullOrEmpty(newStop.NatGazLocality) ? newStop.NatGazLocality : "Unknown";

            if (locality == "Unknown" || locality == newStop.NatGazLocality)
            {
                return locality;
            }

            return newStop.NatGazLocality + ", " + locality;
        }

        /// <summary>
        /// Mapper entries win and are lowercased, so a mapping of bs to BUS turns bs into bus.
        /// Without a mapping, the already lowercased type is kept only if AllowedServiceModes
        /// contains it, and otherwise becomes null.
        /// </summary>
        protected static string SetMode(IDictionary<string, string> modeMapper, string mode)
        {
            if (modeMapper != null && modeMapper.ContainsKey(mode))
            {
                return modeMapper[mode].ToLower();
            }
            else if (!AllowedServiceModes().Contains(mode)) {
                return null;
            }

            return mode;
        }
    }
}
