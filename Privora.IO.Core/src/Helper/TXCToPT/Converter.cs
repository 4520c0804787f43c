/*
 * Turns one TransXChange XML document into a CIF Lite PTNetwork made of services, stops, route
 * directions, route headers, trip headers and trip times. ConvertSync runs the steps in a fixed
 * order: import and schema check, reference check, operator-code fill-in, service creation, stop
 * loading, journey merging, direction collection, grouping of stop lists by operator, line and
 * direction, trip building, and validation. The steps share state through the parsed document in
 * _TXC, the output in _network, the _serviceJourneys table and a set of running id counters.
 * Earlier steps change the document that later steps read: they mark services "IGNORE", set
 * journeys to null and rewrite operator codes and journey pattern references.
 */
using Privora.IO.Contract;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Contract.Extensions;
using Privora.IO.Contract.Model.TXC.Args;
using Privora.IO.Contract.Model.TXC.Interfaces;
using Privora.IO.Core.Helper.TXC;
using Privora.IO.Core.Importers;
using Privora.IO.Library;
using PointMap.PatternFinder;
using PointMap.Service.PatternFinder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Service = Privora.IO.Contract.Service;
using PTNetwork = Privora.IO.Contract.CIF.Lite.PTNetwork;
using VehicleType = Privora.IO.Contract.CIF.Lite.VehicleType;

namespace Privora.IO.Core.Helper.TXCToPT
{
    /// <summary>
    /// One instance covers one file and one date window. ConvertSync resets neither _network nor
    /// the id counters, so calling it twice on the same instance adds to the network built by the
    /// first call.
    /// </summary>
    public sealed class Converter
    {
        private string _filePath = "";
        private string _schemaFile = "";

        /// <summary>
        /// The selection window. Trip headers take _startDate as their start and the day before
        /// _endDate as their end. The weekday checks in GetOperatingDays only look at the seven
        /// days that begin at _startDate.
        /// </summary>
        private DateTime _startDate;
        private DateTime _endDate;

        /// <summary>
        /// Holds the parsed document, set by ConvertSync. Later steps change it in place: operator
        /// codes are filled in, services out of the window get Description "IGNORE", merged
        /// journeys become null entries, and journey pattern references are copied between
        /// journeys.
        /// </summary>
        private TransXChange _TXC;
        /// <summary>
        /// The network being built and returned. Its id is 0 and is copied onto every service and
        /// route direction.
        /// </summary>
        private PTNetwork _network;

        public int Progress { get; set; }

        public event EventHandler<TXCImporterCompletedArgs> Completed;
        public event EventHandler<TXCImporterProgressArgs> ProgressChanged;

        /// <summary>
        /// When true, only identical stop sequences share a route header
        /// (TypeOfPatternFinder.Exact). When false, the pattern finder's CreatePattern mode merges
        /// stop lists.
        /// </summary>
        private readonly bool _exactRouteMatching;
        /// <summary>
        /// Passed with the service mode to TXCtoPTHelper.GetVehicleType to choose the vehicle type.
        /// It may be null.
        /// </summary>
        private readonly Dictionary<string, string> _vehicleMapping;
        /// <summary>
        /// Stops from an earlier import. They seed the network's stop lookup and are given to the
        /// validity checks. Null means there are none.
        /// </summary>
        private readonly List<Stop> _existingStops;
        private BackgroundWorker _worker;
        /// <summary>
        /// The number of days after _startDate that GetOperatingDays checks, one for each weekday
        /// flag.
        /// </summary>
        private const int NumberOfDaysInWeek = 7;
        /// <summary>
        /// A copy of the journey list taken before MergeJourneys nulls any entries. Journeys that
        /// refer to another journey are resolved against it.
        /// </summary>
        private List<VehicleJourney> _unmatchedJourneys;
        /// <summary>
        /// Keyed by (national operator code, line name), then by the first letter of the direction,
        /// then by the running journey index. The value is that journey's ordered stop references.
        /// FindJourneysInEachService fills it and FillServiceJourneys reads it.
        /// </summary>
        private Dictionary<(string, string), Dictionary<char, Dictionary<int, List<string>>>> _serviceJourneys;

        /// <summary>
        /// Reports and removes document parts whose references do not resolve.
        /// CheckNetworkReferences turns its report into a log entry.
        /// </summary>
        private readonly ITxcReferencesChecker _txcReferencesChecker;

        /// <summary>
        /// Converts a Transxchange xml file to Transmodel format.
        /// </summary>
        /// <param name="txcReferencesChecker"></param>
        /// <param name="filePath">The filename and path of the Transxchange file.</param>
        /// <param name="schemaFile">The schema to validate the TransXChange file against.</param>
        /// <param name="startDate">The date from which to accept services which are included in the TransXChange file.</param>
        /// <param name="endDate">The date at which to accept services which are included in the TransXChange file.</param>
        /// <param name="exactRouteMatching">Indicates if an exact sequence of stops is required for a route to be in one direction. If False then list patter finder is is exclude one missed stop stateful </param>
        /// <param name="existingStops">List of already imported stops in this import - for instance if another Transxchange file</param>
        /// <param name="vehicleMapping">vehicle mapping lookup</param>
        public Converter(
            ITxcReferencesChecker txcReferencesChecker,
            string filePath, 
            DateTime startDate, 
            DateTime endDate, 
            string schemaFile = "", 
            bool exactRouteMatching = false, 
            List<Stop> existingStops = null, 
            Dictionary<string, string> vehicleMapping = null )
        {
            // The constructor only stores its arguments. No file is read until ConvertSync runs.
            _filePath = filePath;
            _schemaFile = schemaFile;
            _startDate = startDate;
            _endDate = endDate;
            _existingStops = existingStops;
            // The network id 0 given here is later stamped on services and route directions.
            _network = new PTNetwork {PTNetworkId = 0};
            _exactRouteMatching = exactRouteMatching;
            _vehicleMapping = vehicleMapping;
            _txcReferencesChecker = txcReferencesChecker;
        }

        private struct TimingLinkStruct
        {
            public string StopPointRef { get; set; }
            public string RunTime { get; set; }
        }

        /// <summary>
        /// Converts the file to a PTNetwork
        /// </summary>
        /// <returns></returns>
        public PTNetwork ConvertSync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The importer is bound to the file path. The schema file is only supplied at Import.
            var txcImporter = new TransXChangeImporter(_filePath);

            // Cancellation is checked only before and after the import. Once the conversion steps
            // start they run to the end.
            cancellationToken.ThrowIfCancellationRequested();

            // Problems the importer collects appear in txcImporter.Exceptions, which is checked
            // next.
            _TXC = txcImporter.Import(_schemaFile);

            cancellationToken.ThrowIfCancellationRequested();

            // checking set value of ports during importing txc and adding error to Log
            if (txcImporter.Exceptions.Any())
            {
                // Each importer message becomes a schema validation log entry. The network is
                // returned with logs and no content, so none of the later steps run on a document
                // that failed import.
                txcImporter.Exceptions.ForEach((e) => _network.AddLog(LogType.TXCSchemaValidationException, e.Message));
                return _network;
            }

            // Runs before any conversion so the network log records the references the checker
            // reports as missing and removes.
            CheckNetworkReferences(_TXC);

            // pre-processing

            Preprocessing(_TXC);

            // conversion
            GetPTNetworkBaseServices();

            // GetPTNetworkBaseServices marks every out-of-window service "IGNORE". When all
            // services are marked, or the document has no services at all (All is true on an empty
            // list), the network is returned with its logs only. This early return also keeps
            // GetRouteDirections from running on an empty service list.
            if (_TXC.Services.All(s => s.Description == "IGNORE"))
            {
                return _network;
            }

            // Existing stops are loaded into the lookup before this file's stops are added. Stop
            // ids resolved later by GetStopIdByStopLocation can then come from either source.
            if (_existingStops != null)
            {
                _network.InitiateStopLookup(_existingStops);
            }

            // Stop points are added when either plain stop points or annotated stop point
            // references are present.
            if ((_TXC.StopPoints.StopPoints.IsNotNullOrEmpty()) || (_TXC.StopPoints.AnnotatedStopPointRef.IsNotNullOrEmpty()))
            {
                _network.AddStopPoints(_TXC.StopPoints);
            }

            // check for the same vehicle journeys and add it with days of operation of the journeys
            MergeJourneys();
            
            // Runs after MergeJourneys, so it reads the directions of surviving journeys only,
            // including the "C" that MergeJourneys sets on circular ones.
            GetRouteDirections();

            //creates a dictionary of all service journeys for both directions
            FindJourneysInEachService();

            //fills in server journeys with tripHeaders, tripTimes and routeHeaders
            FillServiceJourneys();

            // Validation runs last, on the finished network.
            ValidityCheck();
            return _network;
        }


        /// <summary>
        /// first copy codes to nationalOperatorCode
        /// </summary>
        /// <param name="txc"></param>
        private void Preprocessing(TransXChange txc)
        {
            // NationalOperatorCode becomes the key for services and for the operator dictionary in
            // FillServiceJourneys, so every operator needs one. The fallback order is
            // OperatorCode, then OperatorShortName, then Id. For example, an operator with an
            // empty code and short name "ABC" gets "ABC".
            var operatorsWithNoNationalOpCode = txc.Operators.AllOperators.Values.Where(@operator => string.IsNullOrEmpty(@operator.NationalOperatorCode));

            foreach (OperatorOperator @operator in operatorsWithNoNationalOpCode)
            {
                if (!string.IsNullOrEmpty(@operator.OperatorCode))
                {
                    @operator.NationalOperatorCode = @operator.OperatorCode;
                }
                else if (!string.IsNullOrEmpty(@operator.OperatorShortName))
                {
                    @operator.NationalOperatorCode = @operator.OperatorShortName;
                }
                else
                {
                    @operator.NationalOperatorCode = @operator.Id;
                }
            }
        }

        /// <summary>
        /// Merges equal vehicle journeys and adds operating days 
        /// </summary>
        private void MergeJourneys()
        {
            // The copy keeps every journey even after entries of _TXC.VehicleJourneys are set to
            // null below. Before the loop, each journey with a VehicleJourneyRef takes the
            // JourneyPatternRef of the journey whose code it names; First throws when no journey
            // has that code.
            _unmatchedJourneys = new List<VehicleJourney>(_TXC.VehicleJourneys);

            Dictionary<string, Service> serviceDic = _TXC.ServicesDictionary;
            Dictionary<string, JourneyPatternSection> journeyPatternSectionDic = _TXC.JourneyPatternSectionsDictionary;
                        
            // Taking VJ Code from unmatched journeys. This is done because of the influence of _serviceJourneys functionality
            // on the _TXC.VehicleJourneys list.
            _TXC.VehicleJourneys.ForEach(vj => vj.JourneyPatternRef = vj.VehicleJourneyRef == null ? vj.JourneyPatternRef :
                _unmatchedJourneys.First(v => v.VehicleJourneyCode == vj.VehicleJourneyRef).JourneyPatternRef);

            // The count is fixed here. Merged journeys are set to null rather than removed, so
            // indexes stay stable throughout the pairwise loop.
            var numberOfVehicleJourneys = _TXC.VehicleJourneys.Count;

            // Each journey is compared only with later ones. An entry already merged away is null
            // and is skipped as both first and second partner.
            for (var i = 0; i < numberOfVehicleJourneys; i++)
            {
                if (_TXC.VehicleJourneys[i] == null)
                {
                    continue;
                }

                // The id is the 1-based position in the journey list. It is used later as the trip
                // header code when VehicleJourneyCode is missing, and in log messages.
                _TXC.VehicleJourneys[i].Id = (i + 1).ToString();

                // The fingerprint is the list of "stop run time" strings built from the journey
                // pattern, which IsJourneysEqual compares.
                var firstVehicleJourney = GetStopsAndTimingLinksFromVehicleJourney(_TXC.VehicleJourneys[i], serviceDic, journeyPatternSectionDic);

                // A journey the helper finds circular gets direction "C".
                // FindJourneysInEachService prefers the journey's own direction over its
                // pattern's, so "C" decides its grouping.
                if (TXCtoPTHelper.CheckForCircularDirection(firstVehicleJourney))
                {
                    _TXC.VehicleJourneys[i].Direction = "C";
                }

                for (var j = i + 1; j < numberOfVehicleJourneys; j++)
                {
                    // Only journeys with the same DepartureTime text are candidates. For example,
                    // "08:00:00" and "08:00" never merge.
                    if ((_TXC.VehicleJourneys[j] == null) || (_TXC.VehicleJourneys[i].DepartureTime != _TXC.VehicleJourneys[j].DepartureTime))
                    {
                        continue;
                    }

                    var secondVehicleJourney = GetStopsAndTimingLinksFromVehicleJourney(_TXC.VehicleJourneys[j], serviceDic, journeyPatternSectionDic);

                    if (IsJourneysEqual(firstVehicleJourney, secondVehicleJourney))
                    {
                        // When the merge is refused, for example because of different bank holiday
                        // types or missing weekday data on the first journey, both journeys are
                        // kept.
                        if (MergeOperatingDays(_TXC.VehicleJourneys[i], _TXC.VehicleJourneys[j], serviceDic))
                        {
                            // Setting the entry to null removes the second journey from every
                            // later step, since all of them filter out null entries.
                            _TXC.VehicleJourneys[j] = null;
                        }
                    }
                }
            }
        }

        private bool MergeOperatingDays(VehicleJourney vehicleJourney1, VehicleJourney vehicleJourney2, Dictionary<string, Service> serviceDic)
        {
            // The first journey must have weekday data in its first profile's first regular day
            // type. Otherwise nothing is merged. The second journey is not checked here.
            List<WeekDays> daysOfWeek = vehicleJourney1?.OperatingProfiles?.FirstOrDefault()?.RegularDayTypes?.FirstOrDefault()?.DaysOfWeek;

            if (daysOfWeek == null)
            {
                // skip holidays

                return false;
            }

            (string vehicleJourney1BankHolidayType, DaysOfWeek vehicleJourney1OperatingDays) = GetOperatingDays(vehicleJourney1.OperatingProfiles?.FirstOrDefault());
            // Throws KeyNotFoundException when the journey's ServiceRef names no service in the
            // dictionary.
            Service service1 = serviceDic[vehicleJourney1.ServiceRef];
            (string service1BankHolidayType, DaysOfWeek service1OperatingDays) = GetOperatingDays(service1.OperatingProfiles?.FirstOrDefault());

            // A journey's days are the intersection of its own days and its service's days. For
            // example, a journey running MondayToFriday on a MondayToSunday service runs
            // MondayToFriday. A journey with no profile gives None, so the intersection is None.
            DaysOfWeek daysOfWeek1 = vehicleJourney1OperatingDays & service1OperatingDays;
            // The journey's bank holiday type wins, and the service's is used only when the
            // journey has none.
            string bankHolidayType1 = vehicleJourney1BankHolidayType ?? service1BankHolidayType;

            (string vehicleJourney2BankHolidayType, DaysOfWeek vehicleJourney2OperatingDays) = GetOperatingDays(vehicleJourney2.OperatingProfiles?.FirstOrDefault());
            Service service2 = serviceDic[vehicleJourney2.ServiceRef];
            (string service2BankHolidayType, DaysOfWeek service2OperatingDays) = GetOperatingDays(service2.OperatingProfiles?.FirstOrDefault());

            DaysOfWeek daysOfWeek2 = vehicleJourney2OperatingDays & service2OperatingDays;
            string bankHolidayType2 = vehicleJourney2BankHolidayType ?? service2BankHolidayType;

            // Journeys with different bank holiday types stay separate. Two null types count as
            // equal.
            if (bankHolidayType1 != bankHolidayType2)
            {
                return false;
            }

            // The merged journey runs on every day either journey ran on.
            DaysOfWeek mergedDays = daysOfWeek1 | daysOfWeek2;

            // In WeekDays an empty string marks a day as set and null marks it as unset. The
            // composite members are tried first, so a union that equals one of them is written as
            // that single element.
            var wd = new WeekDays();

            if (mergedDays == DaysOfWeek.MondayToFriday)
            {
                wd.MondayToFriday = string.Empty;
            }
            else if (mergedDays == DaysOfWeek.MondayToSaturday)
            {
                wd.MondayToSaturday = string.Empty;
            }
            else if (mergedDays == DaysOfWeek.MondayToSunday)
            {
                wd.MondayToSunday = string.Empty;
            }
            else if (mergedDays == DaysOfWeek.Weekend)
            {
                wd.Weekend = string.Empty;
            }
            else
            {
                wd.Monday = mergedDays.HasFlag(DaysOfWeek.Monday) ? string.Empty : null;
                wd.Tuesday = mergedDays.HasFlag(DaysOfWeek.Tuesday) ? string.Empty : null;
                wd.Wednesday = mergedDays.HasFlag(DaysOfWeek.Wednesday) ? string.Empty : null;
                wd.Thursday = mergedDays.HasFlag(DaysOfWeek.Thursday) ? string.Empty : null;
                wd.Friday = mergedDays.HasFlag(DaysOfWeek.Friday) ? string.Empty : null;
                wd.Sunday = mergedDays.HasFlag(DaysOfWeek.Sunday) ? string.Empty : null;
                wd.Saturday = mergedDays.HasFlag(DaysOfWeek.Saturday) ? string.Empty : null;
            }

            // Only the first journey is updated, and its first regular day type is replaced by the
            // single merged WeekDays. The second journey is set to null by the caller.
            vehicleJourney1.OperatingProfiles.First().RegularDayTypes.First().DaysOfWeek = new List<WeekDays>() { wd };

            return true;
        }

        /// <summary>
        /// Returns true for two equal vehicle journeys
        /// </summary>
        /// <param name="journey1"></param>
        /// <param name="journey2"></param>
        /// <returns></returns>
        public static bool IsJourneysEqual(List<string> journey1, List<string> journey2)
        {
            // Equality means the same length and the same strings in the same order, compared one
            // by one.
            if (journey1.Count != journey2.Count)
            {
                return false;
            }

            for (var i = 0; i < journey1.Count; i++)
            {
                if (journey1[i] != journey2[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Running id counters, each starting at 1 for this converter and increased every time an
        /// object of that kind is created. Service-level and trip-level assistance services and
        /// facility sets are numbered separately.
        /// </summary>
        private int AssistanceServiceId = 1;
        private int ServiceFacilitySetId = 1;
        private int TripHeaderAssistanceServiceId = 1;
        private int TripHeaderServiceFacilitySetId = 1;
        private int AccessVehicleEquipmentId = 1;
        private int VehiclePassengerInfoEquipmentId = 1;
        private int WheelchairVehicleEquipmentId = 1;
        private int AccessibilityBookingId = 1;
        private int StopAccessibilityId = 1;

        private void AddTripHeader(AddTripHeaderParams tripHeader)
        {
            // The assistance service's availability weekdays are converted to flags and stored on
            // the CIF Lite copy.
            var operatingDay = tripHeader.AssistanceService?.Availability?.DaysOfWeek?.FirstOrDefault();
            var operatingDays = TXCtoPTHelper.FindOperatingDays(operatingDay);
            var assistanceService = tripHeader.AssistanceService != null ? new Contract.CIF.Lite.AssistanceService(tripHeader.AssistanceService, operatingDays) : null;
            if (assistanceService != null)
            {
                assistanceService.Id = (TripHeaderAssistanceServiceId++).ToString();
            }

            if (tripHeader.ServiceFacilitySet != null)
            {
                // The id is written onto the facility set object passed in, and the trip header
                // then references that same object.
                tripHeader.ServiceFacilitySet.Id = (TripHeaderServiceFacilitySetId++).ToString();
            }

            // The header covers the whole selection window, with the end moved back one day, so
            // _endDate is treated as exclusive. Each weekday becomes "1" or "0" from the flags.
            // The journey code falls back to the position id set in MergeJourneys, and a missing
            // bank holiday type becomes "".
            _network.TripHeaders.Add(new TripHeader
            {
                TripHeaderId = tripHeader.HeaderId,
                StartDate = _startDate,
                EndDate = _endDate.AddDays(-1),
                Monday = tripHeader.OperatingDays.HasFlag(DaysOfWeek.Monday) ? "1" : "0",
                Tuesday = tripHeader.OperatingDays.HasFlag(DaysOfWeek.Tuesday) ? "1" : "0",
                Wednesday = tripHeader.OperatingDays.HasFlag(DaysOfWeek.Wednesday) ? "1" : "0",
                Thursday = tripHeader.OperatingDays.HasFlag(DaysOfWeek.Thursday) ? "1" : "0",
                Friday = tripHeader.OperatingDays.HasFlag(DaysOfWeek.Friday) ? "1" : "0",
                Saturday = tripHeader.OperatingDays.HasFlag(DaysOfWeek.Saturday) ? "1" : "0",
                Sunday = tripHeader.OperatingDays.HasFlag(DaysOfWeek.Sunday) ? "1" : "0",
                Code = tripHeader.VehicleJourney.VehicleJourneyCode ?? tripHeader.VehicleJourney.Id,
                BankHoliday = tripHeader.BankHoliday ?? "",
                RouteHeaderId = tripHeader.RouteHeaderId,
                VehicleType = tripHeader.VehicleType,
                Index = -1,
                AssistanceService = assistanceService,
                ServiceFacilitySet = tripHeader.ServiceFacilitySet
            });
        }

        /// <summary>
        /// Adds one TripTime for each timing link of one journey pattern section, plus a terminal
        /// row after the last link of the last section. It returns the arrival time at the
        /// section's end so the caller can start the next section there. timeId and
        /// lastWaitTimeOutMins are passed by ref because they carry over from one section to the
        /// next.
        /// </summary>
        private DateTime AddTripTimes(int headerId, ref int timeId, VehicleType VehicleType, VehicleJourney vehiclejourney, List<JourneyPatternSectionRefs> JPSrefs, DateTime arrive, JourneyPatternSectionRefs JPSRef, List<JourneyPatternTimingLink> timingLinks, ref double lastWaitTimeOutMins)
        {
            foreach (JourneyPatternTimingLink timingLink in timingLinks)
            {
                // Only the first From and the first To of each link are read.
                From from = timingLink.Froms[0];
                To to = timingLink.Tos[0];
                var waitTimeIn = @from.WaitTime;
                var waitTimeOut = to.WaitTime;
                var runTime = timingLink.RunTime;

                // A journey-level timing link that points at this pattern link overrides the
                // pattern's wait times and run time, but only for values that are non-empty.
                if (vehiclejourney.VehicleJourneyTimingLinks?.Any(tl => tl.JourneyPatternTimingLinkRef == timingLink.Id) == true)
                {
                    VehicleJourneyTimingLink vehicleJourneyTimingLink = vehiclejourney.VehicleJourneyTimingLinks.First(tl => tl.JourneyPatternTimingLinkRef == timingLink.Id);

                    if (vehicleJourneyTimingLink.Froms.IsNotNullOrEmpty())
                    {
                        if (!string.IsNullOrEmpty(vehicleJourneyTimingLink.Froms[0]?.WaitTime))
                        {
                            waitTimeIn = vehicleJourneyTimingLink.Froms[0].WaitTime;
                        }
                    }

                    if (vehicleJourneyTimingLink.Tos.IsNotNullOrEmpty())
                    {
                        if (!string.IsNullOrEmpty(vehicleJourneyTimingLink.Tos[0]?.WaitTime))
                        {
                            waitTimeOut = vehicleJourneyTimingLink.Tos[0].WaitTime;
                        }
                    }

                    if (!string.IsNullOrEmpty(vehicleJourneyTimingLink.RunTime))
                    {
                        runTime = vehicleJourneyTimingLink.RunTime;
                    }
                }

                // Any '-' in the run time is treated as a backwards timing. It is logged and
                // replaced with zero minutes, so times never run backwards.
                if (runTime.Contains('-'))
                {
                    // if the run time is negative, change to zero and write to Log
                    _network.AddLog(LogType.BackwardTimingException, $"Backwards timing at timing link ID: {timingLink.Id} from stop point {timingLink.Froms.First().StopPointRef} to stop point {timingLink.Tos.First().StopPointRef}. Changed to 'PT0M'");
                    runTime = $"PT0M";
                }

                double runTimeInMinutes = ParsRunTime.ToMinutes(runTime);
                double waitTimeInInMinutes = string.IsNullOrEmpty(waitTimeIn) ? 0 : ParsRunTime.ToMinutes(waitTimeIn);
                // Departure is the arrival plus the From wait at this stop plus the To wait
                // carried over from the previous link. For example, arriving at 08:00 with a 1
                // minute From wait and a carried 2 minute wait departs at 08:03, and a 5 minute
                // run arrives at the next stop at 08:08.
                DateTime departureTime = arrive.AddMinutes(waitTimeInInMinutes + lastWaitTimeOutMins);
                DateTime nextArrivalTime = departureTime.AddMinutes(runTimeInMinutes);
                // This link's To wait applies at the next stop, so it is held back and added to
                // the next link's departure.
                lastWaitTimeOutMins = string.IsNullOrEmpty(waitTimeOut) ? 0 : ParsRunTime.ToMinutes(waitTimeOut);

                // Times are stored as HHmm integers, so 08:03 becomes 803. Crossing midnight drops
                // the day: 23:58 plus a 5 minute run gives 0003, stored as 3.
                int arrivalTime = int.Parse(arrive.ToString("HHmm"));
                int departTime = int.Parse(departureTime.ToString("HHmm"));
                int nextTime = int.Parse(nextArrivalTime.ToString("HHmm"));

                // The assistance days come from the From stop's accessibility data. The CIF Lite
                // accessibility object is only built when that stop has accessibility data.
                DaysOfWeek operatingDays = TXCtoPTHelper.FindOperatingDays(timingLink.Froms.First().StopAccessibility?.Assistance?.AssistanceTimes?.DaysOfWeek?.FirstOrDefault());
                Contract.CIF.Lite.StopAccessibility stopAccessibility = null;
                if (from.StopAccessibility != null)
                {
                    stopAccessibility = new Contract.CIF.Lite.StopAccessibility(from.StopAccessibility, operatingDays);
                    stopAccessibility.Id = (StopAccessibilityId++).ToString();
                }

                _network.TripTimes.Add(new TripTime
                {
                    TripHeaderId = headerId,
                    TripTimeId = timeId,
                    ArrivalTime = arrivalTime,
                    DepartureTime = departTime,
                    NextStopArrivalTime = nextTime,
                    StopId = _network.GetStopIdByStopLocation(timingLink.Froms.First().StopPointRef),
                    NextStopId = _network.GetStopIdByStopLocation(timingLink.Tos.First().StopPointRef),
                    VehicleType = VehicleType,
                    StopAccessibility = stopAccessibility
                });
                // Trip time ids run across all trips of the network, not just within one trip.
                timeId++;
                // The next link starts from this link's arrival time, before waits are added.
                arrive = nextArrivalTime;

                // The terminal row is written only after the last link of the last section. It has
                // equal arrival and departure times, NextStopArrivalTime 0 and no next stop.
                if (timingLink == timingLinks.Last() && JPSRef == JPSrefs.Last())
                {
                    arrivalTime = nextTime;
                    operatingDays = TXCtoPTHelper.FindOperatingDays(timingLink.Tos.First().StopAccessibility?.Assistance?.AssistanceTimes?.DaysOfWeek?.FirstOrDefault());
                    Contract.CIF.Lite.StopAccessibility stopAccessibility2 = null;
                    if (to.StopAccessibility != null)
                    {
                        stopAccessibility2 = new Contract.CIF.Lite.StopAccessibility(to.StopAccessibility, operatingDays);
                        stopAccessibility2.Id = (StopAccessibilityId++).ToString();
                    }

                    _network.TripTimes.Add(new TripTime
                    {
                        TripHeaderId = headerId,
                        TripTimeId = timeId,
                        ArrivalTime = arrivalTime,
                        DepartureTime = arrivalTime,
                        NextStopArrivalTime = 0,
                        StopId = _network.GetStopIdByStopLocation(timingLink.Tos.First().StopPointRef),
                        VehicleType = VehicleType,
                        StopAccessibility = stopAccessibility2
                    });
                    timeId++;
                }
            }

            // The caller passes this value back in as the start time for the next section.
            return arrive;
        }

        /// <summary>
        /// Groups the values AddTripHeader needs for one journey.
        /// </summary>
        private struct AddTripHeaderParams
        {
            public int HeaderId { get; set; }
            public VehicleType VehicleType { get; set; }
            public int RouteHeaderId { get; set; }
            public VehicleJourney VehicleJourney { get; set; }
            public DaysOfWeek OperatingDays { get; set; }
            public string BankHoliday { get; set; }
            public Contract.AssistanceService AssistanceService { get; set; }
            public ServiceFacilitySet ServiceFacilitySet { get; set; }
        }

        /// <summary>
        /// Finds all the directions each service operates in. For each service collects list of all stops with all journey patterns for each direction.  
        /// For each service sorts the list of journey patterns by direction. Finds Differences between the list of journey patterns and
        /// assigns them to diffrent RouteCode and lineGroupNumber.
        /// </summary>
        private void FindJourneysInEachService()
        {
            // return if there are no services
            if (!_network.Services.Any())
            {
                return;
            }

            // One entry is created for each network service, keyed by the same (operator code,
            // line name) pair that the journeys are grouped under below.
            _serviceJourneys = _network.Services.Select(s => (s.OperatorId, s.Number)).ToDictionary(id => id, id => new Dictionary<char, Dictionary<int, List<string>>>());
            // Null entries are dropped in the same way as in FillServiceJourneys, which reads the
            // journey indexes recorded here as positions in its own non-null list.
            var allJourneys = _TXC.VehicleJourneys.Where(j => j != null).ToList();

            // One counter runs across all services and is increased once for each journey visited,
            // so every journey gets its own stop list key.
            var journeyIndex = 0;
            foreach (Service service in _TXC.Services)
            {
                // Do not add duplicates
                if (service.Description == "IGNORE")
                {
                    continue;
                }

                // The operator code here is the one Preprocessing filled in, which matches the
                // keys created above.
                var operatorCode = _TXC.Operators.AllOperators[service.RegisteredOperatorRef].NationalOperatorCode;

                foreach (VehicleJourney journey in allJourneys.Where(j => j.ServiceRef == service.ServiceCode))
                {
                    var lineName = service.Lines.FirstOrDefault(l => l.Id == journey.LineRef).LineName;
                    var id = ValueTuple.Create(operatorCode, lineName);

                    // Journey patterns are looked up only in the service's first standard service.
                    JourneyPattern pattern = service.StandardServices.FirstOrDefault().JourneyPatterns.FirstOrDefault(t => t.Id == journey.JourneyPatternRef);
                    // The group is the first letter, in upper case, of the journey's direction, or
                    // of its pattern's direction when the journey has none. For example,
                    // "outbound" groups under 'O', and a circular journey groups under 'C'.
                    var direction = journey.Direction == null ? pattern.Direction.ToUpper().Substring(0, 1)[0] : journey.Direction.ToUpper().Substring(0, 1)[0];
                    _serviceJourneys[id][direction] = _serviceJourneys[id].ContainsKey(direction) ? _serviceJourneys[id][direction] : new Dictionary<int, List<string>>();

                    // The stop list is built from the first link's From and To, then only the To
                    // of each later link. When a later section starts, its first From is skipped
                    // if the list already holds it. For example, A→B, B→C followed by a section
                    // C→D gives A, B, C, D.
                    foreach (JourneyPatternSectionRefs JPSref in pattern.JourneyPatternSectionRefs)
                    {
                        List<JourneyPatternTimingLink> journeyPatternTimingLinks = _TXC.JourneyPatternSections.FirstOrDefault(jps => jps.Id == JPSref.Value).JourneyPatternTimingLinks.ToList();
                        var countOfTimingLinks = journeyPatternTimingLinks.Count();
                        for (var linkIndex = 0; linkIndex < countOfTimingLinks; linkIndex++)
                        {
                            if (linkIndex == 0)
                            {
                                if (_serviceJourneys[id][direction].ContainsKey(journeyIndex))
                                {
                                    if (!_serviceJourneys[id][direction][journeyIndex].Contains(journeyPatternTimingLinks[linkIndex].Froms.FirstOrDefault().StopPointRef))
                                    {
                                        _serviceJourneys[id][direction][journeyIndex].Add(journeyPatternTimingLinks[linkIndex].Froms.FirstOrDefault().StopPointRef);
                                    }

                                    _serviceJourneys[id][direction][journeyIndex].Add(journeyPatternTimingLinks[linkIndex].Tos.FirstOrDefault().StopPointRef);
                                }
                                else
                                {
                                    _serviceJourneys[id][direction].Add(journeyIndex, new List<string>
                                    {
                                        journeyPatternTimingLinks[linkIndex].Froms.FirstOrDefault().StopPointRef,
                                        journeyPatternTimingLinks[linkIndex].Tos.FirstOrDefault().StopPointRef
                                    });
                                }
                            }
                            else
                            {
                                // The entry for this index always exists at this point, because
                                // the first link of the first section created it.
                                _serviceJourneys[id][direction][journeyIndex].Add(journeyPatternTimingLinks[linkIndex].Tos.FirstOrDefault().StopPointRef);
                            }
                        }
                    }

                    // The index moves on once per journey, after all of its sections.
                    journeyIndex++;
                }
            }
        }

        private void FillServiceJourneys()
        {
            // Nothing is built when FindJourneysInEachService returned early because there were no
            // services.
            if ((_serviceJourneys == null) || !_serviceJourneys.Any())
            {
                return;
            }

            // The list must match the order used in FindJourneysInEachService, because pattern
            // finder keys are read back as positions in it.
            List<VehicleJourney> allJourneys = _TXC.VehicleJourneys.Where(j => j != null).ToList();
            Dictionary<string, JourneyPatternSection> journeyPatternSectionDic = _TXC.JourneyPatternSectionsDictionary;

            var vehicleJourneyId = 1;
            var tripTimeId = 1;
            // Period dates and departure times are parsed with British day and month order.
            var formatProvider = new CultureInfo("en-GB");
            var matcher = new ListPatternFinder();
            // Throws ArgumentException when two operators share a national operator code.
            var operatorDictionary = _TXC.Operators.AllOperators.Values.ToDictionary(o => o.NationalOperatorCode);

            foreach (KeyValuePair<ValueTuple<string, string>, Dictionary<char, Dictionary<int, List<string>>>> serviceJourney in _serviceJourneys)
            {
                // Find type of services with the same stop pattern
                string operatorCode = serviceJourney.Key.Item1;
                // The service of this operator that holds the line (a file may hold several
                // services of one operator).
                Service service = _TXC.Services.First(s => s.Description != "IGNORE" && s.RegisteredOperatorRef == operatorDictionary[operatorCode].Id && s.Lines.Any(l => l.LineName == serviceJourney.Key.Item2));
                VehicleType vehicleType = TXCtoPTHelper.GetVehicleType(_vehicleMapping, service.Mode ?? "");
                // Only the first operating period counts. A missing start or end date leaves that
                // side open, as MinValue or MaxValue.
                var startDate = service.OperatingPeriods[0].StartDate;
                var endDate = service.OperatingPeriods[0].EndDate;
                DateTime start = startDate != null ? DateTime.Parse(startDate, formatProvider) : DateTime.MinValue;
                DateTime end = endDate != null ? DateTime.Parse(endDate, formatProvider) : DateTime.MaxValue;

                foreach (var innerServiceJourney in serviceJourney.Value)
                {
                    // Groups the stop lists of one direction into patterns. Exact requires
                    // identical stop sequences, while CreatePattern merges lists by stop order under the
                    // pattern finder's own rules. Each pattern becomes one route header.
                    PatternFinderResult patternFinderResult = matcher.Find(innerServiceJourney.Value, _exactRouteMatching ? TypeOfPatternFinder.Exact : TypeOfPatternFinder.CreatePattern);
                    foreach (KeyValuePair<int, List<string>> pattern in patternFinderResult.Patterns)
                    {
                        // The journeys mapped to this pattern are looked up by index and sorted by
                        // the text of their departure time.
                        var journeysInPattern = patternFinderResult.ListToPatternMapper.Where(l => l.Value == pattern.Key).Select(l => allJourneys[l.Key]).OrderBy(vj => vj.DepartureTime).ToList();

                        VehicleJourney firstJourney = journeysInPattern.First();
                        // add new route header
                        var routeHeaderId = _network.AddRouteHeader(firstJourney, _TXC);
                        // adding all RouteStops to the route header
                        var stopSequence = 1;

                        // The pattern's stops are numbered from 1 in order. The counter is
                        // captured by the lambda.
                        pattern.Value.ForEach(s => _network.AddRouteStop(routeHeaderId, s, stopSequence++));
                        // Add TripHeaders and TripTimes
                        foreach (VehicleJourney vehicleJourney in journeysInPattern)
                        {
                            // days of operations and exceptions
                            (string bankHolidayType, DaysOfWeek operatingDays) = GetOperatingDays(service, start, end, vehicleJourney);

                            // A journey with no operating day in the checked week gets no trip
                            // header and no trip times, and it does not use up a header id.
                            if (operatingDays == DaysOfWeek.None)
                            {
                                continue;
                            }

                            JourneyPattern jp = service.StandardServices[0].JourneyPatternsDic[vehicleJourney.JourneyPatternRef];

                            // A journey-level assistance service takes precedence over the journey
                            // pattern's, and the facility set below is chosen the same way.
                            var assistanceService = 
                                vehicleJourney.Operationals?.FirstOrDefault()?.AssistanceService ??
                                jp.Operationals?.FirstOrDefault()?.AssistanceService ??
                                null;

                            var serviceFacilitySet =
                                vehicleJourney.Operationals?.FirstOrDefault()?.ServiceFacilitySet ??
                                jp.Operationals?.FirstOrDefault()?.ServiceFacilitySet ??
                                null;

                            // The header id is the running journey counter, and the trip times
                            // below use the same number.
                            var addTripHeader = new AddTripHeaderParams
                            {
                                /* header */ 
                                HeaderId = vehicleJourneyId, 
                                VehicleType = vehicleType, 
                                RouteHeaderId = routeHeaderId, 
                                VehicleJourney = vehicleJourney, 
                                OperatingDays = operatingDays, 
                                BankHoliday = bankHolidayType, 
                                AssistanceService = assistanceService,
                                ServiceFacilitySet = serviceFacilitySet
                            };

                            // add trip header
                            AddTripHeader(addTripHeader);

                            // add TripTimes
                            DateTime sequenceRunningTime = DateTime.MinValue;
                            // When parsing fails, TryParse leaves DateTime.MinValue, so the trip's
                            // times start at 0000. The failure is logged.
                            if (!DateTime.TryParse(vehicleJourney.DepartureTime, formatProvider, DateTimeStyles.None, out sequenceRunningTime))
                            {
                                _network.AddLog(LogType.Default, "Departure Time is invalid for vehicle journey " + vehicleJourney.Id + " (" + vehicleJourney.DepartureTime + ") and set to (" + sequenceRunningTime.ToLongTimeString() + ")");
                            }

                            // The carried wait is reset for each journey and passed from section
                            // to section within it.
                            double lastWaitTimeOutMins = 0;
                            foreach (JourneyPatternSectionRefs JPSref in jp.JourneyPatternSectionRefs)
                            {
                                List<JourneyPatternTimingLink> timingLinks = journeyPatternSectionDic[JPSref.Value].JourneyPatternTimingLinks;
                                // Each section starts at the time the previous section ended.
                                sequenceRunningTime = AddTripTimes(vehicleJourneyId, ref tripTimeId, vehicleType, vehicleJourney, jp.JourneyPatternSectionRefs, sequenceRunningTime, JPSref, timingLinks, ref lastWaitTimeOutMins);
                            }

                            // The id increases only after a header has been written.
                            vehicleJourneyId++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works out the bank holiday type and the weekday flags for one journey within the week
        /// that begins at _startDate. Regular days come first, then bank holiday handling, then
        /// clipping to the service period, then special days of operation and non-operation.
        /// </summary>
        private (string, DaysOfWeek) GetOperatingDays(Service service, DateTime serviceStart, DateTime serviceEnd, VehicleJourney vehicleJourney)
        {
            (string journeyBankHolidayType, DaysOfWeek journeyOperatingDays) = GetOperatingDays(vehicleJourney.OperatingProfiles?.FirstOrDefault());
            (string serviceBankHolidayType, DaysOfWeek serviceOperatingDays) = GetOperatingDays(service.OperatingProfiles?.FirstOrDefault());

            // The journey's own days replace the service's days instead of being intersected with
            // them, unlike in MergeOperatingDays.
            DaysOfWeek operatingDays = journeyOperatingDays != DaysOfWeek.None ? journeyOperatingDays : serviceOperatingDays;
            string bankHolidayType = journeyBankHolidayType ?? serviceBankHolidayType;

            // The flags are replaced by what the helper returns. It is given the serviced
            // organisations, the journey's profiles (or the service's when the journey has none)
            // and the selection window.
            operatingDays = TXCtoPTHelper.FindBankHolidayOperations(_TXC.ServicedOrganisations, vehicleJourney.OperatingProfiles ?? service.OperatingProfiles, operatingDays, _startDate, _endDate);

            // Special days are taken only from the journey's first profile, never from the
            // service's.
            List<DateTime> specialDaysOfOperation = GetSpecialDaysOfOperation(vehicleJourney.OperatingProfiles?.FirstOrDefault(), serviceStart, serviceEnd);
            List<DateTime> specialDaysOfNonOperation = GetSpecialDaysOfNonOperation(vehicleJourney.OperatingProfiles?.FirstOrDefault(), serviceStart, serviceEnd);

            // Each of the seven days after _startDate sets or clears its own weekday flag. The
            // cast requires DaysOfWeek to use bit 1 << n for System.DayOfWeek value n, where
            // Sunday is 0. A Wednesday, for example, maps to 1 << 3 = 8.
            for (var dayIndex = 0; dayIndex < NumberOfDaysInWeek; dayIndex++)
            {
                DateTime checkDate = _startDate.AddDays(dayIndex);
                var checkDay = (DaysOfWeek)(1 << (int)checkDate.DayOfWeek);

                // A weekday whose date in the checked week falls outside the service period is
                // cleared. For example, if the service starts on the third day of the window, the
                // weekdays of the first two days are dropped.
                if ((checkDate < serviceStart) || (checkDate > serviceEnd))
                {
                    operatingDays &= ~checkDay;
                }

                // Special days of operation are added before special days of non-operation are
                // removed, so a date listed in both ends up as not operating.
                if (specialDaysOfOperation.Any())
                {
                    if (specialDaysOfOperation.Contains(checkDate))
                    {
                        operatingDays |= checkDay;
                    }
                }

                if (specialDaysOfNonOperation.Any())
                {
                    if (specialDaysOfNonOperation.Contains(checkDate))
                    {
                        operatingDays &= ~checkDay;
                    }
                }
            }

            return (bankHolidayType, operatingDays);
        }

        /// <summary>
        /// Returns a null type and None for a null profile. The days come from the first regular
        /// day type's first WeekDays entry.
        /// </summary>
        private (string, DaysOfWeek) GetOperatingDays(OperatingProfile operatingProfile)
        {
            string bankHolidayType = null;
            DaysOfWeek operatingDays = DaysOfWeek.None;

            RegularDayType regularDayType = operatingProfile?.RegularDayTypes?.FirstOrDefault();
            if (regularDayType != null)
            {
                operatingDays = TXCtoPTHelper.FindOperatingDays(regularDayType.DaysOfWeek?.FirstOrDefault());

                // A HolidaysOnly element marks the profile as running on bank holidays (B, bank holidays only).
                if (regularDayType.HolidaysOnly != null)
                {
                    bankHolidayType = CIFBankHolidayType.B.ToString();
                }
            }

            // When the regular day type gives no days, the profile's own DaysOfWeek is tried. If
            // that gives days, the bank holiday type is cleared, so a HolidaysOnly marker only
            // survives when no weekdays are found.
            if (operatingDays == DaysOfWeek.None)
            {
                operatingDays = TXCtoPTHelper.FindOperatingDays(operatingProfile?.DaysOfWeek?.FirstOrDefault());

                if (operatingDays != DaysOfWeek.None)
                {
                    bankHolidayType = null;
                }
            }
 
            return (bankHolidayType, operatingDays);
        }

        private List<DateTime> GetSpecialDaysOfOperation(OperatingProfile operatingProfile, DateTime serviceStart, DateTime serviceEnd)
        {
            // Combines the profile's DaysOfOperations with those of its first
            // SpecialDaysOperations entry. The result is then expanded into single dates.
            List<OperatingDays> specialDaysOperation = operatingProfile?.DaysOfOperations ?? new List<OperatingDays>();
            
            List<OperatingDays> specialDaysOperationDays = operatingProfile?.SpecialDaysOperations?.FirstOrDefault()?.DaysOfOperations;
            if (specialDaysOperationDays != null)
            {
                specialDaysOperation.AddRange(specialDaysOperationDays);
            }

            return GetSpecialOperatingDateTimes(specialDaysOperation, serviceStart, serviceEnd);
        }

        private List<DateTime> GetSpecialDaysOfNonOperation(OperatingProfile operatingProfile, DateTime serviceStart, DateTime serviceEnd)
        {
            // Does the same as GetSpecialDaysOfOperation for days of non-operation.
            List<OperatingDays> specialDaysNonOperation = operatingProfile?.DaysOfNonOperation ?? new List<OperatingDays>();

            List<OperatingDays> specialDaysOperationDays = operatingProfile?.SpecialDaysOperations?.FirstOrDefault()?.DaysOfNonOperations;
            if (specialDaysOperationDays != null)
            {
                specialDaysNonOperation.AddRange(specialDaysOperationDays);
            }

            return GetSpecialOperatingDateTimes(specialDaysNonOperation, serviceStart, serviceEnd);
        }

        /// <summary>
        /// Expands each date range into single days and keeps those inside the service period. For
        /// example, a five-day range where the service starts on its third day yields the third,
        /// fourth and fifth days. Null ranges are skipped.
        /// </summary>
        private List<DateTime> GetSpecialOperatingDateTimes(IEnumerable<OperatingDays> daysOfOperation, DateTime serviceStart, DateTime serviceEnd)
        {
            var specialOperatingDateTimes = new List<DateTime>();

            var temp = daysOfOperation
                .SelectMany(d => d.DateRanges)
                .Where(d => d != null);

            foreach (DateRange dateRange in temp)
            {
                // Parsed with the current culture, not with the en-GB provider used for the
                // service periods.
                var from = DateTime.Parse(dateRange.StartDate);
                var to = DateTime.Parse(dateRange.EndDate);

                for (var date = from; date <= to; date = date.AddDays(1))
                {
                    if (date < serviceStart)
                    {
                        continue;
                    }

                    // Days ascend within a range, so once one day is past the service end no later
                    // day can qualify.
                    if (date > serviceEnd)
                    {
                        break;
                    }

                    specialOperatingDateTimes.Add(date);
                }
            }

            return specialOperatingDateTimes;
        }

        /// <summary>
        /// Builds the fingerprint used to find duplicate journeys. There is one "stop run time"
        /// string for the From stop of each link, and each section ends with its last To stop
        /// paired with the last link's run time. For example, A→B PT5M and B→C PT3M give "A PT5M",
        /// "B PT3M", "C PT3M". Only journey pattern run times are used, not journey-level timing
        /// links.
        /// </summary>
        private List<string> GetStopsAndTimingLinksFromVehicleJourney(VehicleJourney vj, Dictionary<string, Service> servicesDictionary, Dictionary<string, JourneyPatternSection> journeyPatternSections)
        {
            var stops = new List<string>();
            IEnumerable<JourneyPatternSection> JPSs =
                servicesDictionary[vj.ServiceRef]
                    .StandardServices[0]                    
                    .JourneyPatternsDic[vj.JourneyPatternRef]
                    .JourneyPatternSectionRefs
                    .Select(JPSref => journeyPatternSections[JPSref.Value]);

            foreach (JourneyPatternSection journeyPatternSection in JPSs)
            {
                for (var counter = 0; counter < journeyPatternSection.JourneyPatternTimingLinks.Count; counter++)
                {
                    stops.Add(journeyPatternSection.JourneyPatternTimingLinks[counter].Froms[0].StopPointRef + " " + journeyPatternSection.JourneyPatternTimingLinks[counter].RunTime);
                }

                stops.Add(journeyPatternSection.JourneyPatternTimingLinks[journeyPatternSection.JourneyPatternTimingLinks.Count - 1].Tos[0].StopPointRef + " " + journeyPatternSection.JourneyPatternTimingLinks[journeyPatternSection.JourneyPatternTimingLinks.Count - 1].RunTime);
            }

            return stops;
        }

        /// <summary>
        /// Filter out services that are not importing or exporting. and adds Cif services to netwoprk
        /// </summary>
        private void GetPTNetworkBaseServices()
        {
            // Builds one CIF Lite service for each line of each in-window service. Out-of-window
            // services are marked "IGNORE" so later steps skip them.
            Dictionary<string, OperatorOperator> operators = _TXC.Operators.AllOperators;
            // filter services that does not match the search criteria
            foreach (Service service in _TXC.Services)
            {
                // Throws KeyNotFoundException when the service's registered operator is not in the
                // operator dictionary.
                OperatorOperator @operator = operators[service.RegisteredOperatorRef];

                var mode = service.Mode ?? "";
                VehicleType vehicleType = VehicleType.LightRail;

                vehicleType = TXCtoPTHelper.GetVehicleType(_vehicleMapping, mode);

                // Only the first operating period is read. A missing start or end date leaves that
                // side open.
                DateTime startDate = service.OperatingPeriods.First().StartDate != null ? DateTime.Parse(service.OperatingPeriods.First().StartDate, new CultureInfo("en-GB")) : DateTime.MinValue;
                DateTime endDate = service.OperatingPeriods.First().EndDate != null ? DateTime.Parse(service.OperatingPeriods.First().EndDate, new CultureInfo("en-GB")) : DateTime.MaxValue;

                // skip if the service does not run between selective period
                if (!TXCtoPTHelper.LiesWithinOperatingPeriod(_startDate, _endDate, startDate, endDate))
                {
                    _network.AddLog(LogType.ServiceException, "Service " + service.ServiceCode + " does not run within the selected dates, " + "\r\n" +
                                                     $" this service operates from {startDate.ToShortDateString()} to {endDate.ToShortDateString()}");

                    // Setting "IGNORE" is how later steps skip this service: the early return in
                    // ConvertSync and the service loops in FindJourneysInEachService and
                    // FillServiceJourneys all test for it.
                    service.Description = "IGNORE";
                    continue;
                }

                foreach (Line line in service.Lines)
                {
                    // line name is the service number and combining with operatorNationalCode is the service ID
                    var lineName = line.LineName;
                    // The service key is the national operator code followed by the line name. For
                    // example, code "ABCD" and line "12" give "ABCD12".
                    var serviceId = @operator.NationalOperatorCode + lineName;

                    // Each equipment object is built with the days from its own availability.
                    // operatingDays is reused for the next object.
                    DaysOfWeek operatingDays = TXCtoPTHelper.FindOperatingDays(service.VehicleType?.VehicleEquipment?.AccessVehicleEquipment?.Availability?.DaysOfWeek?.FirstOrDefault());
                    Contract.CIF.Lite.AccessVehicleEquipment AccessVehicleEquipment = service.VehicleType?.VehicleEquipment?.AccessVehicleEquipment != null
                        ? new Contract.CIF.Lite.AccessVehicleEquipment(service.VehicleType?.VehicleEquipment?.AccessVehicleEquipment, operatingDays)
                        : null;

                    operatingDays = TXCtoPTHelper.FindOperatingDays(service.VehicleType?.VehicleEquipment?.PassengerInfoEquipment?.Availability?.DaysOfWeek?.FirstOrDefault());
                    Contract.CIF.Lite.VehiclePassengerInfoEquipment VehiclePassengerInfoEquipment = service.VehicleType?.VehicleEquipment?.PassengerInfoEquipment != null
                        ? new Contract.CIF.Lite.VehiclePassengerInfoEquipment(service.VehicleType?.VehicleEquipment?.PassengerInfoEquipment, operatingDays)
                        : null;

                    operatingDays = TXCtoPTHelper.FindOperatingDays(service.VehicleType?.VehicleEquipment?.WheelchairVehicleEquipment?.Availability?.DaysOfWeek?.FirstOrDefault());
                    Contract.CIF.Lite.WheelchairVehicleEquipment WheelchairVehicleEquipment = service.VehicleType?.VehicleEquipment?.WheelchairVehicleEquipment != null
                        ? new Contract.CIF.Lite.WheelchairVehicleEquipment(service.VehicleType?.VehicleEquipment?.WheelchairVehicleEquipment, operatingDays)
                        : null;

                    operatingDays = TXCtoPTHelper.FindOperatingDays(service.AssistanceService?.Availability?.DaysOfWeek?.FirstOrDefault());
                    Contract.CIF.Lite.AssistanceService assistanceService = service.AssistanceService != null ? new Contract.CIF.Lite.AssistanceService(service.AssistanceService, operatingDays) : null;

                    List<OperatorAccessibilityBooking> accessibilityBookings = null;
                    // Each booking is copied with a running id across the whole network. The list
                    // stays null when the operator has none.
                    if (@operator.AccessibilityBookings?.Any() == true)
                    {
                        accessibilityBookings = new List<OperatorAccessibilityBooking>();
                        for (var i = 0; i < @operator.AccessibilityBookings.Count; i++)
                        {
                            accessibilityBookings.Add(new OperatorAccessibilityBooking
                            {
                                Id = AccessibilityBookingId++,
                                WheelchairBookingRequired = @operator.AccessibilityBookings[i].WheelchairBookingRequired,
                                BookingMethod = @operator.AccessibilityBookings[i].BookingMethod,
                                BookingUrl = @operator.AccessibilityBookings[i].BookingUrl,
                                ContactTelephoneNumber = @operator.AccessibilityBookings[i].ContactTelephoneNumber,
                                Note = @operator.AccessibilityBookings[i].Note,
                            });
                        }
                    }

                    // The service id is the current service count plus one, read before
                    // AddService. The imported date is today's date with no time part.
                    var cifService = new Contract.CIF.Lite.Service
                    {
                        HeadSign = line.LineName,
                        ImportedDate = DateTime.Now.Date,
                        Number = line.LineName,
                        OperatorId = @operator.NationalOperatorCode,
                        PTNetworkId = _network.PTNetworkId,
                        ServiceId = _network.Services.Count + 1,
                        Suspend = false,
                        VehicleType = vehicleType,
                        OperatorLegalName = "",
                        AccessVehicleEquipment = AccessVehicleEquipment,
                        VehiclePassengerInfoEquipment = VehiclePassengerInfoEquipment,
                        WheelchairVehicleEquipment = WheelchairVehicleEquipment,
                        Description = service.VehicleType?.Description,
                        VehicleTypeCode = service.VehicleType?.VehicleTypeCode,
                        WheelchairAccessible = service.VehicleType?.WheelchairAccessible,
                        OperatorAccessibilityBookings = accessibilityBookings,
                        AssistanceService = assistanceService,
                        ServiceFacilitySet = service.ServiceFacilitySet,
                    };

                    // Ids are assigned after construction from the service-level counters. The
                    // facility set is the document's own object, so its id is written onto it
                    // directly.
                    if (cifService.AssistanceService != null)
                    {
                        cifService.AssistanceService.Id = (AssistanceServiceId++).ToString();
                    }

                    if (cifService.ServiceFacilitySet != null)
                    {
                        cifService.ServiceFacilitySet.Id = (ServiceFacilitySetId++).ToString();
                    }

                    if (cifService.AccessVehicleEquipment != null)
                    {
                        cifService.AccessVehicleEquipment.Id = AccessVehicleEquipmentId++;
                    }

                    if (cifService.VehiclePassengerInfoEquipment != null)
                    {
                        cifService.VehiclePassengerInfoEquipment.Id = VehiclePassengerInfoEquipmentId++;
                    }

                    if (cifService.WheelchairVehicleEquipment != null)
                    {
                        cifService.WheelchairVehicleEquipment.Id = WheelchairVehicleEquipmentId++;
                    }

                    // Registered under the operator-plus-line key built above.
                    _network.AddService(serviceId, cifService);
                }
            }
        }

        private void GetRouteDirections()
        {
            // Directions are read from the first service's first standard service only. The early
            // return in ConvertSync guarantees that at least one service exists here.
            StandardService timingStandardService = _TXC.Services.FirstOrDefault().StandardServices.FirstOrDefault();
            if (timingStandardService == null)
            {
                return;
            }

            // These are the first letters, in upper case, of the Direction enum names, used to
            // check each direction text found in the document.
            var directions = Enum.GetValues(typeof(Direction)).Cast<Direction>().Select(d => d.ToString().ToUpper().Substring(0, 1)).ToArray();

            // Match all of the journey pattern directions to all of the book directions.
            List<string> choices = timingStandardService.JourneyPatterns.Select(jp => jp.Direction).Distinct().ToList();
            // Sometimes people will put "Inward" as the journey pattern direction, or "Outward".
            // When this happens, the directions are titled :
            // "I","I","I","I",or "O","O".
            // On the other hand, in book we will sometimes have directions titled:
            // "1","2","3",...

            // In the case that nobody picks "1","2","3" and instead picks "I","I","I","I", or "O","O"
            // We must adjust the defaults titles for directions. So we adjust titles by adding to the
            // journey pattern example titles "I" and "O".

            // "I" and "O" will also be added with the "1","2", ... options.
            var options = _TXC.VehicleJourneys.Where(j => j != null).Select(j => j.Direction).Distinct().ToList();
            
            // merge options
            choices.AddRange(options.Where(j => j != null).ToList());

            // Pattern and journey directions are passed to AddRouteDirection one by one, so a
            // value appearing in both is passed twice. For example, "outbound" is stored as "O"
            // when a Direction name begins with O.
            foreach (string direction in choices)
            {
                // A direction whose first letter matches no Direction name is stored as the first
                // letter of Direction.Unknown.
                _network.AddRouteDirection(directions.Contains(direction.ToUpper().Substring(0, 1)) ? direction.ToUpper().Substring(0, 1) : Direction.Unknown.ToString().Substring(0, 1));
            }

            // Every route direction, including any added earlier, gets this network's id.
            _network.RouteDirections.ForEach(rd =>
            {
                rd.PTNetworkId = _network.PTNetworkId;
            });
        }

        /// <summary>
        /// Validity check after importing
        /// </summary>
        private void ValidityCheck()
        {
            // The checks run on the finished network and also receive the stops from earlier
            // imports.
            var checks = new TXCValidationChecks(_network, _existingStops);
            checks.DoValidityChecks();
        }

        private void CheckNetworkReferences(TransXChange transXChange)
        {
            // The checker returns the missing references grouped by kind. Each kind that has
            // entries becomes one line of a single log entry.
            var missedReferences = _txcReferencesChecker.CheckAndRemovedMissedReferences(transXChange);

            var logRecords = new List<string>();
            if (missedReferences.Services.Any())
            {
                logRecords.Add("Missed Services: " + string.Join(", ", missedReferences.Services));
            }

            if (missedReferences.JourneyPatternSection.Any())
            {
                logRecords.Add("Missed Journey Pattern Section: " + string.Join(", ", missedReferences.JourneyPatternSection));
            }

            if (missedReferences.JourneyPatterns.Any())
            {
                logRecords.Add("Missed Journey Patterns: " + string.Join(", ", missedReferences.JourneyPatterns));
            }

            if (missedReferences.RouteSection.Any())
            {
                logRecords.Add("Missed Route Section: " + string.Join(", ", missedReferences.RouteSection));
            }

            if (missedReferences.Routes.Any())
            {
                logRecords.Add("Missed Routes: " + string.Join(", ", missedReferences.Routes));
            }

            if (missedReferences.Lines.Any())
            {
                logRecords.Add("Missed Lines: " + string.Join(", ", missedReferences.Lines));
            }

            if (logRecords.Any())
            {
                // Nothing is logged when all references resolved.
                _network.AddLog(LogType.ReferencesMissing, "Some data is not referenced correctly and has not been imported:\r\n\t" + string.Join("\r\n\t", logRecords));
            }
        }
    }
}
