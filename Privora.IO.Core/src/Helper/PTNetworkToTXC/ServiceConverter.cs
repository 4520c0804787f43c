/*
 * Converts the lite PTNetwork into TransXChange service data, but only for the network's first
 * service. FillServices builds one Service with one Line. While building it, the same conversion
 * writes operators and vehicle journeys into the shared txc document passed to the constructor.
 * Journey patterns are made one per trip header with the id "JP" plus the TripHeaderId, and
 * vehicle journeys point back to them with the same formula. tripTimesToJPS must already map each
 * trip time that has a next stop to its journey pattern section id. Throughout, empty source
 * strings become null so those elements are left out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Contract.Model;
using PTNetwork = Privora.IO.Contract.CIF.Lite.PTNetwork;
using Service = Privora.IO.Contract.Service;
using AssistanceService = Privora.IO.Contract.AssistanceService;

namespace Privora.IO.Core.Helper.PTNetworkToTXC
{
    /// <summary>
    /// Holds the state of one conversion. Call FillServices once per instance: a second call adds
    /// the same TripHeaderIds to tripHeadersToJP again, and Dictionary.Add throws on a duplicate
    /// key.
    /// </summary>
    public class ServiceConverter
    {
        // variables
        private PTNetwork network;
        /// <summary>
        /// Output document shared with the caller. CreateOperatorWithRef adds operators to it, and
        /// AddVehicleJourneys replaces its VehicleJourneys list.
        /// </summary>
        private Contract.TransXChange txc;
        /// <summary>
        /// startDate and endDate bound the service's single operating period. They also serve as
        /// the outer limits for each trip's non-operation date ranges.
        /// </summary>
        private DateTime startDate;
        private DateTime endDate;
        /// <summary>
        /// Keyed by TripTimeId, with journey pattern section ids as values. SetStandardServices
        /// expects an entry for every trip time whose NextStopId is not 0 and throws
        /// KeyNotFoundException if one is missing.
        /// </summary>
        private Dictionary<int, string> tripTimesToJPS;

        /// <summary>
        /// Filled by SetStandardServices with TripHeaderId mapped to the journey pattern id, for
        /// example 42 mapped to "JP42".
        /// </summary>
        private Dictionary<int, string> tripHeadersToJP;

        // constructor
        public ServiceConverter(PTNetwork network, Contract.TransXChange txc, DateTime startDate, DateTime endDate, Dictionary<int, string> tripTimesToJPS)
        {
            this.network = network;
            this.txc = txc;
            this.startDate = startDate;
            this.endDate = endDate;
            this.tripTimesToJPS = tripTimesToJPS;
            // Starts empty for each instance, so mappings from earlier conversions never leak in.
            this.tripHeadersToJP = new Dictionary<int, string>();
        }

        // methods
        public List<Service> FillServices(Dictionary<string, string> modeMapper)
        {
            List<Service> services = new List<Service>();

            // Only the first service is converted, so the returned list holds at most one Service
            // whatever the network contains.
            BaseService s = network.Services.FirstOrDefault();
            // Stays at 1, so every line id here starts with "1_".
            int countLine = 1;

            // With no service, the method returns an empty list and leaves txc untouched, because
            // no operator or vehicle journey is written.
            if (s == null)
            {
                return services;
            }

            // Built only when the source has assistance data. Each empty string becomes null, and
            // Availability is null when the source says every day with no times.
            AssistanceService assistanceService = s.AssistanceService == null ? null : new AssistanceService()
            {
                AssistanceServiceType = string.IsNullOrEmpty(s.AssistanceService.AssistanceServiceType) ? null : s.AssistanceService.AssistanceServiceType,
                AssistanceAvailability = string.IsNullOrEmpty(s.AssistanceService.AssistanceAvailability) ? null : s.AssistanceService.AssistanceAvailability,
                AccessibilityTrainedStaff = string.IsNullOrEmpty(s.AssistanceService.AccessibilityTrainedStaff) ? null : s.AssistanceService.AccessibilityTrainedStaff,
                Name = string.IsNullOrEmpty(s.AssistanceService.Name) ? null : s.AssistanceService.Name,
                Availability = getAvailability(s.AssistanceService.Monday, s.AssistanceService.Tuesday, s.AssistanceService.Wednesday, s.AssistanceService.Thursday, s.AssistanceService.Friday, s.AssistanceService.Saturday, s.AssistanceService.Sunday, s.AssistanceService.StartTime, s.AssistanceService.EndTime, s.AssistanceService.DayOffset),
                AccessibilityTools = string.IsNullOrEmpty(s.AssistanceService.AccessibilityTools) ? null : s.AssistanceService.AccessibilityTools,
                Languages = string.IsNullOrEmpty(s.AssistanceService.Languages) ? null : s.AssistanceService.Languages,
                EmergencyServices = string.IsNullOrEmpty(s.AssistanceService.EmergencyServices) ? null : s.AssistanceService.EmergencyServices
            };

            // Follows the same rule as the assistance service: null when absent in the source, and
            // each empty facility list mapped to null.
            ServiceFacilitySet serviceFacilitySet = s.ServiceFacilitySet == null ? null : new ServiceFacilitySet()
            {
                CateringFacilityList = string.IsNullOrEmpty(s.ServiceFacilitySet.CateringFacilityList) ? null : s.ServiceFacilitySet.CateringFacilityList,
                FareClasses = string.IsNullOrEmpty(s.ServiceFacilitySet.FareClasses) ? null : s.ServiceFacilitySet.FareClasses,
                NuisanceFacilityList = string.IsNullOrEmpty(s.ServiceFacilitySet.NuisanceFacilityList) ? null : s.ServiceFacilitySet.NuisanceFacilityList,
                PassengerCommsFacilityList = string.IsNullOrEmpty(s.ServiceFacilitySet.PassengerCommsFacilityList) ? null : s.ServiceFacilitySet.PassengerCommsFacilityList,
                SanitaryFacilityList = string.IsNullOrEmpty(s.ServiceFacilitySet.SanitaryFacilityList) ? null : s.ServiceFacilitySet.SanitaryFacilityList,
                AccommodationFacilityList = string.IsNullOrEmpty(s.ServiceFacilitySet.AccommodationFacilityList) ? null : s.ServiceFacilitySet.AccommodationFacilityList,
                LuggageCarriageFacilityList = string.IsNullOrEmpty(s.ServiceFacilitySet.LuggageCarriageFacilityList) ? null : s.ServiceFacilitySet.LuggageCarriageFacilityList,
                ReservationFacilityList = string.IsNullOrEmpty(s.ServiceFacilitySet.ReservationFacilityList) ? null : s.ServiceFacilitySet.ReservationFacilityList
            };

            ServiceVehicleType serviceVehicleType = null;
            // A vehicle type is created only when at least one of these four sources is present.
            // Inside it, each missing equipment part stays null rather than being an empty object.
            if (s.AccessVehicleEquipment != null ||
                s.VehiclePassengerInfoEquipment != null ||
                s.WheelchairVehicleEquipment != null ||
                !string.IsNullOrEmpty(s.WheelchairAccessible))
            {
                serviceVehicleType = new ServiceVehicleType()
                {
                    VehicleEquipment = new VehicleEquipment()
                    {
                        AccessVehicleEquipment = s.AccessVehicleEquipment != null ? getAccessVehilceEquipment(s.AccessVehicleEquipment) : null,
                        PassengerInfoEquipment = s.VehiclePassengerInfoEquipment != null ? getPassengerInfoEquipment(s.VehiclePassengerInfoEquipment) : null,
                        WheelchairVehicleEquipment = s.WheelchairVehicleEquipment != null ? getWheelchairVehicleEquipment(s.WheelchairVehicleEquipment) : null
                    },
                    WheelchairAccessible = string.IsNullOrEmpty(s.WheelchairAccessible) ? null : s.WheelchairAccessible
                };
            }

            // Initializer order matters. CreateOperatorWithRef writes to txc.Operators and
            // SetStandardServices fills tripHeadersToJP while this object is built, before
            // AddVehicleJourneys runs. Example: HeadSign "X5  " with OperatorId "ABC" gives
            // ServiceCode "X5_ABC", because TrimEnd removes only trailing spaces.
            Service txcService = new Service()
            {
                ServiceCode = s.HeadSign.TrimEnd(' ') + "_" + s.OperatorId,
                OperatingPeriods = new List<DateRange>()
                {
                    new DateRange(startDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"))
                },
                RegisteredOperatorRef = CreateOperatorWithRef(s.OperatorId, s.OperatorAccessibilityBookings),
                StopRequirements = new List<StopRequirement>() { 
                    new StopRequirement() 
                    {
                        // Set to an empty string rather than null. getDaysOfWeek uses the same
                        // convention to mark a flag as set.
                        NoNewStopsRequired = string.Empty
                    }
                },
                Description = CreateServiceDescription(),
                Mode = SetMode(modeMapper, s.VehicleType.ToString()),
                Lines = new List<Line>()
                {
                    new Line()
                    {
                        // With the example above, this gives the line id "1_X5_ABC".
                        // AddVehicleJourneys reads it back through Lines.First().Id.
                        Id = string.Format("{0}_{1}_{2}", countLine, s.HeadSign.TrimEnd(' '), s.OperatorId),
                        LineName = s.HeadSign.TrimEnd(' ')
                    }
                },
                StandardServices = SetStandardServices(),
                AssistanceService = assistanceService,
                ServiceFacilitySet = serviceFacilitySet,
                VehicleType = serviceVehicleType
            };

            // Must run after txcService exists because it reads Lines and ServiceCode from it. Its
            // results go into txc.VehicleJourneys, not into the service.
            AddVehicleJourneys(s, txcService);
            services.Add(txcService);
            return services;
        }

        /// <summary>
        /// Turns seven "1"/"0" day flags plus an optional time band into a DayType, or into null
        /// when availability is unrestricted.
        /// </summary>
        private DayType getAvailability(string monday, string tuesday, string wednesday, string thursday, string friday, string saturday, string sunday, string startTime, string endTime, string dayOffset)
        {
            // Returns null only for all seven days with all three time values null. Any other case
            // always gets a Timeband, even one whose fields are all null. Example: Monday to
            // Friday "1" with no times gives MondayToFriday and an empty Timeband.
            if (monday == "1" && tuesday == "1" && wednesday == "1" && thursday == "1" && friday == "1" && saturday == "1" && sunday == "1" && startTime == null && endTime == null && dayOffset == null)
            {
                return null;
            }

            return new DayType()
            {
                DaysOfWeek = getDaysOfWeek(monday, tuesday, wednesday, thursday, friday, saturday, sunday),
                Timeband = new Timeband()
                {
                    StartTime = startTime,
                    EndTime = endTime,
                    DayOffset = dayOffset
                }
            };
        }

        /// <summary>
        /// Always returns a one-element list. Combined day names are tried before single days.
        /// </summary>
        private List<WeekDays> getDaysOfWeek(string Monday, string Tuesday, string Wednesday, string Thursday, string Friday, string Saturday, string Sunday)
        {
            // eg. MondayToFriday
            WeekDays weekDays = new WeekDays();
            // The combined patterns need an exact "0" for the excluded days. Monday to Friday "1"
            // with Saturday and Sunday null do not match here and fall through to the per-day
            // flags instead.
            if (Monday == "1" && Tuesday == "1" && Wednesday == "1" && Thursday == "1" && Friday == "1" && Saturday == "0" && Sunday == "0")
            {
                weekDays.MondayToFriday = "";
                return new List<WeekDays>()
                {
                    weekDays
                };
            }
            if (Monday == "1" && Tuesday == "1" && Wednesday == "1" && Thursday == "1" && Friday == "1" && Saturday == "1" && Sunday == "0")
            {
                weekDays.MondayToSaturday = "";
                return new List<WeekDays>()
                {
                    weekDays
                };
            }
            if (Monday == "1" && Tuesday == "1" && Wednesday == "1" && Thursday == "1" && Friday == "1" && Saturday == "1" && Sunday == "1")
            {
                weekDays.MondayToSunday = "";
                return new List<WeekDays>()
                {
                    weekDays
                };
            }
            // Only Saturday and Sunday "1" with the five weekdays exactly "0" count as Weekend.
            if (Monday == "0" && Tuesday == "0" && Wednesday == "0" && Thursday == "0" && Friday == "0" && Saturday == "1" && Sunday == "1")
            {
                weekDays.Weekend = "";
                return new List<WeekDays>()
                {
                    weekDays
                };
            }

            // Fallback path: each day is set only when its flag is exactly "1". Monday and
            // Wednesday "1" with the rest "0" sets just those two days. All "0" sets none, but the
            // list still has its one element.
            weekDays.Monday = Monday == "1" ? "" : null;
            weekDays.Tuesday = Tuesday == "1" ? "" : null;
            weekDays.Wednesday = Wednesday == "1" ? "" : null;
            weekDays.Thursday = Thursday == "1" ? "" : null;
            weekDays.Friday = Friday == "1" ? "" : null;
            weekDays.Saturday = Saturday == "1" ? "" : null;
            weekDays.Sunday = Sunday == "1" ? "" : null;
            return new List<WeekDays>()
            {
                weekDays
            };
        }

        private Contract.WheelchairVehicleEquipment getWheelchairVehicleEquipment(Contract.CIF.Lite.WheelchairVehicleEquipment wheelchairVehicleEquipment)
        {
            // Id is copied as text. A booking number becomes a contact telephone number only when
            // it is non-empty; otherwise ContactTelephoneNumber is null.
            return new Contract.WheelchairVehicleEquipment()
            {
                Id = wheelchairVehicleEquipment.Id.ToString(),
                SuitableFor = string.IsNullOrEmpty(wheelchairVehicleEquipment.SuitableFor) ? null : wheelchairVehicleEquipment.SuitableFor,
                ContactTelephoneNumber = !string.IsNullOrEmpty(wheelchairVehicleEquipment.BookingNumber)
                    ? new ContactTelephoneNumber()
                    {
                        TelNationalNumber = wheelchairVehicleEquipment.BookingNumber,
                    }
                    : null,
                Name = string.IsNullOrEmpty(wheelchairVehicleEquipment.Name) ? null : wheelchairVehicleEquipment.Name,
                Availability = getAvailability(wheelchairVehicleEquipment.Monday, wheelchairVehicleEquipment.Tuesday, wheelchairVehicleEquipment.Wednesday, wheelchairVehicleEquipment.Thursday, wheelchairVehicleEquipment.Friday, wheelchairVehicleEquipment.Saturday, wheelchairVehicleEquipment.Sunday, wheelchairVehicleEquipment.StartTime, wheelchairVehicleEquipment.EndTime, wheelchairVehicleEquipment.DayOffset),
                NumberOfWheelChairAreas = string.IsNullOrEmpty(wheelchairVehicleEquipment.NumberOfWheelChairAreas) ? null : wheelchairVehicleEquipment.NumberOfWheelChairAreas,
                WidthOfAccessArea = string.IsNullOrEmpty(wheelchairVehicleEquipment.WidthOfAccessArea) ? null : wheelchairVehicleEquipment.WidthOfAccessArea,
                HeightOfAccessArea = string.IsNullOrEmpty(wheelchairVehicleEquipment.HeightOfAccessArea) ? null : wheelchairVehicleEquipment.HeightOfAccessArea,
                WheelchairTurningCircle = string.IsNullOrEmpty(wheelchairVehicleEquipment.WheelchairTurningCircle) ? null : wheelchairVehicleEquipment.WheelchairTurningCircle,
                BookingRequired = string.IsNullOrEmpty(wheelchairVehicleEquipment.BookingRequired) ? null : wheelchairVehicleEquipment.BookingRequired
            };
        }

        /// <summary>
        /// Copies the in-vehicle passenger information fields, mapping empty strings to null and
        /// computing availability the same way as the other equipment.
        /// </summary>
        private Contract.VehiclePassengerInfoEquipment getPassengerInfoEquipment(Contract.CIF.Lite.VehiclePassengerInfoEquipment vehiclePassengerInfoEquipment)
        {
            Contract.VehiclePassengerInfoEquipment vehiclePassengerInfoEquipment2 = new Contract.VehiclePassengerInfoEquipment()
            {
                Id = vehiclePassengerInfoEquipment.Id.ToString(),
                PassengerInfo = string.IsNullOrEmpty(vehiclePassengerInfoEquipment.PassengerInfo) ? null : vehiclePassengerInfoEquipment.PassengerInfo,
                AccessibilityInfo = string.IsNullOrEmpty(vehiclePassengerInfoEquipment.AccessibilityInfo) ? null : vehiclePassengerInfoEquipment.AccessibilityInfo,
                Name = string.IsNullOrEmpty(vehiclePassengerInfoEquipment.Name) ? null : vehiclePassengerInfoEquipment.Name,
                Availability = getAvailability(vehiclePassengerInfoEquipment.Monday, vehiclePassengerInfoEquipment.Tuesday, vehiclePassengerInfoEquipment.Wednesday, vehiclePassengerInfoEquipment.Thursday, vehiclePassengerInfoEquipment.Friday, vehiclePassengerInfoEquipment.Saturday, vehiclePassengerInfoEquipment.Sunday, vehiclePassengerInfoEquipment.StartTime, vehiclePassengerInfoEquipment.EndTime, vehiclePassengerInfoEquipment.DayOffset)
            };
            return vehiclePassengerInfoEquipment2;
        }

        /// <summary>
        /// Copies every access field one to one, and each empty string becomes null so unset
        /// properties are left out.
        /// </summary>
        private Contract.AccessVehicleEquipment getAccessVehilceEquipment(Contract.CIF.Lite.AccessVehicleEquipment accessVehicleEquipment)
        {
            Contract.AccessVehicleEquipment accessVehicleEquipment2 = new Contract.AccessVehicleEquipment()
            {
                Id = accessVehicleEquipment.Id.ToString(),
                LowFloor = string.IsNullOrEmpty(accessVehicleEquipment.LowFloor) ? null : accessVehicleEquipment.LowFloor,
                Hoist = string.IsNullOrEmpty(accessVehicleEquipment.Hoist) ? null : accessVehicleEquipment.Hoist,
                HoistOperatingRadius = string.IsNullOrEmpty(accessVehicleEquipment.HoistOperatingRadius) ? null : accessVehicleEquipment.HoistOperatingRadius,
                Ramp = string.IsNullOrEmpty(accessVehicleEquipment.Ramp) ? null : accessVehicleEquipment.Ramp,
                RampBearingCapacity = string.IsNullOrEmpty(accessVehicleEquipment.RampBearingCapacity) ? null : accessVehicleEquipment.RampBearingCapacity,
                NumberOfSteps = string.IsNullOrEmpty(accessVehicleEquipment.NumberOfSteps) ? null : accessVehicleEquipment.NumberOfSteps,
                BoardingHeight = string.IsNullOrEmpty(accessVehicleEquipment.BoardingHeight) ? null : accessVehicleEquipment.BoardingHeight,
                GapToPlatform = string.IsNullOrEmpty(accessVehicleEquipment.GapToPlatform) ? null : accessVehicleEquipment.GapToPlatform,
                WidthOfAccessArea = string.IsNullOrEmpty(accessVehicleEquipment.WidthOfAccessArea) ? null : accessVehicleEquipment.WidthOfAccessArea,
                HeightOfAccessArea = string.IsNullOrEmpty(accessVehicleEquipment.HeightOfAccessArea) ? null : accessVehicleEquipment.HeightOfAccessArea,
                AutomaticDoors = string.IsNullOrEmpty(accessVehicleEquipment.AutomaticDoors) ? null : accessVehicleEquipment.AutomaticDoors,
                SuitableFor = string.IsNullOrEmpty(accessVehicleEquipment.SuitableFor) ? null : accessVehicleEquipment.SuitableFor,
                AssistanceNeeded = string.IsNullOrEmpty(accessVehicleEquipment.AssistanceNeeded) ? null : accessVehicleEquipment.AssistanceNeeded,
                AssistedBoardingLocation = string.IsNullOrEmpty(accessVehicleEquipment.AssistedBoardingLocation) ? null : accessVehicleEquipment.AssistedBoardingLocation,
                GuideDogsAllowed = string.IsNullOrEmpty(accessVehicleEquipment.GuideDogsAllowed) ? null : accessVehicleEquipment.GuideDogsAllowed,
                Name = string.IsNullOrEmpty(accessVehicleEquipment.Name) ? null : accessVehicleEquipment.Name,
                Availability = getAvailability(accessVehicleEquipment.Monday, accessVehicleEquipment.Tuesday, accessVehicleEquipment.Wednesday, accessVehicleEquipment.Thursday, accessVehicleEquipment.Friday, accessVehicleEquipment.Saturday, accessVehicleEquipment.Sunday, accessVehicleEquipment.StartTime, accessVehicleEquipment.EndTime, accessVehicleEquipment.DayOffset)
            };
            return accessVehicleEquipment2;
        }

        // add journey patterns
        private List<StandardService> SetStandardServices()
        {
            // A single StandardService collects the journey patterns of every trip header in the
            // network.
            StandardService standardService = new StandardService()
            {
                JourneyPatterns = new List<JourneyPattern>()
            };

            List<TripHeader> journeys = network.TripHeaders;

            // Groups trip times by trip header, with the largest group first. OrderByDescending is
            // stable, so on a tie the group whose first trip time comes earliest in TripTimes
            // wins.
            var tripTimesForGroupedTripHeaders = network.TripTimes.ToList().GroupBy(tt => tt.TripHeaderId).OrderByDescending(g => g.Count());

            // First throws InvalidOperationException when the network has no trip times.
            var tripTimeForTripHeaderWithtMostTripTimes = tripTimesForGroupedTripHeaders.First();

            // Origin and destination are the stop names of the first and last trip time of that
            // group, taken in collection order, not by time.
            standardService.Origin = FindStopLocationFromCode(tripTimeForTripHeaderWithtMostTripTimes.First().StopId);
            standardService.Destination = FindStopLocationFromCode(tripTimeForTripHeaderWithtMostTripTimes.Last().StopId);

            // Runs over all TripHeaders in the network. Each one yields exactly one journey
            // pattern and one tripHeadersToJP entry.
            foreach (TripHeader journey in journeys)
            {
                IEnumerable<TripTime> tripTimes = network.TripTimes.Where(tt => tt.TripHeaderId == journey.TripHeaderId);

                // get the direction of the journey
                RouteHeader routeHeader = network.RouteHeaders.First(rh => rh.RouteHeaderId == journey.RouteHeaderId);
                // Enum.Parse is case-sensitive and throws ArgumentException if the direction name
                // is not a CIFDirection member. The First calls throw if the route header or
                // direction is missing.
                CIFDirection direction = (CIFDirection)Enum.Parse(typeof(CIFDirection), network.RouteDirections
                    .First(d => d.RouteDirectionId == routeHeader.RouteDirectionId).Name);

                // The id format "JP" plus the TripHeaderId must stay equal to the
                // JourneyPatternRef built in AddVehicleJourneys.
                JourneyPattern jp = new JourneyPattern()
                {
                    Id = string.Format("JP{0}", journey.TripHeaderId),
                    Direction = direction.ToTXCDirection().ToString().ToLower(),
                    JourneyPatternSectionRefs = new List<JourneyPatternSectionRefs>()
                };

                // add the JourneyParttern Sections
                foreach (TripTime tripTime in tripTimes.Where(tt => tt.NextStopId != 0))
                {
                    // journey patterns
                    string jps = tripTimesToJPS[tripTime.TripTimeId];
                    // Keeps each section id once, in the order first seen. Sections A, B, A give
                    // refs [A, B], so repeats that are not next to each other are dropped too.
                    if (!jp.JourneyPatternSectionRefs.Any(jpsr => jpsr.Value == jps))
                    {
                        jp.JourneyPatternSectionRefs.Add(new JourneyPatternSectionRefs()
                        {
                            Value = jps
                        });
                    }
                }
                standardService.JourneyPatterns.Add(jp);
                // Throws ArgumentException if the same TripHeaderId appears twice in TripHeaders.
                tripHeadersToJP.Add(journey.TripHeaderId, jp.Id);
            }

            return new List<StandardService>() { standardService };
        }

        private string FindStopLocationFromCode(int stopId)
        {
            // Throws if no stop has this id. A null name becomes a single space.
            return network.Stops.First(s => s.StopId == stopId).Name ?? " ";
        }


        // add vehicle journeys
        private void AddVehicleJourneys(BaseService s, Service txcService)
        {
            // Replaces any existing list, so journeys already held by txc are discarded.
            txc.VehicleJourneys = new List<VehicleJourney>();

            // Unlike SetStandardServices, this covers only the route headers that belong to the
            // converted service.
            foreach (RouteHeader routeHeader in network.RouteHeaders.Where(rh => rh.ServiceId == s.ServiceId))
            {
                foreach (TripHeader tripHeader in network.TripHeaders.Where(th => th.RouteHeaderId == routeHeader.RouteHeaderId))
                {
                    // Trip-level assistance also copies Id and Staffing, which the service-level
                    // copy in FillServices does not set.
                    AssistanceService assistanceService = tripHeader.AssistanceService == null ? null : new AssistanceService()
                    {
                        AssistanceServiceType = string.IsNullOrEmpty(tripHeader.AssistanceService.AssistanceServiceType) ? null : tripHeader.AssistanceService.AssistanceServiceType,
                        AssistanceAvailability = string.IsNullOrEmpty(tripHeader.AssistanceService.AssistanceAvailability) ? null : tripHeader.AssistanceService.AssistanceAvailability,
                        AccessibilityTrainedStaff = string.IsNullOrEmpty(tripHeader.AssistanceService.AccessibilityTrainedStaff) ? null : tripHeader.AssistanceService.AccessibilityTrainedStaff,
                        Id = string.IsNullOrEmpty(tripHeader.AssistanceService.Id) ? null : tripHeader.AssistanceService.Id,
                        Name = string.IsNullOrEmpty(tripHeader.AssistanceService.Name) ? null : tripHeader.AssistanceService.Name,
                        Availability = getAvailability(tripHeader.AssistanceService.Monday, tripHeader.AssistanceService.Tuesday, tripHeader.AssistanceService.Wednesday, tripHeader.AssistanceService.Thursday, tripHeader.AssistanceService.Friday, tripHeader.AssistanceService.Saturday, tripHeader.AssistanceService.Sunday, tripHeader.AssistanceService.StartTime, tripHeader.AssistanceService.EndTime, tripHeader.AssistanceService.DayOffset),
                        Staffing = string.IsNullOrEmpty(tripHeader.AssistanceService.Staffing) ? null : tripHeader.AssistanceService.Staffing,
                        AccessibilityTools = string.IsNullOrEmpty(tripHeader.AssistanceService.AccessibilityTools) ? null : tripHeader.AssistanceService.AccessibilityTools,
                        Languages = string.IsNullOrEmpty(tripHeader.AssistanceService.Languages) ? null : tripHeader.AssistanceService.Languages,
                        EmergencyServices = string.IsNullOrEmpty(tripHeader.AssistanceService.EmergencyServices) ? null : tripHeader.AssistanceService.EmergencyServices
                    };

                    // Trip-level facility set, with Id included; empty strings again become null.
                    ServiceFacilitySet serviceFacilitySet = tripHeader.ServiceFacilitySet == null ? null : new ServiceFacilitySet()
                    {
                        Id = string.IsNullOrEmpty(tripHeader.ServiceFacilitySet.Id) ? null : tripHeader.ServiceFacilitySet.Id,
                        CateringFacilityList = string.IsNullOrEmpty(tripHeader.ServiceFacilitySet.CateringFacilityList) ? null : tripHeader.ServiceFacilitySet.CateringFacilityList,
                        FareClasses = string.IsNullOrEmpty(tripHeader.ServiceFacilitySet.FareClasses) ? null : tripHeader.ServiceFacilitySet.FareClasses,
                        NuisanceFacilityList = string.IsNullOrEmpty(tripHeader.ServiceFacilitySet.NuisanceFacilityList) ? null : tripHeader.ServiceFacilitySet.NuisanceFacilityList,
                        PassengerCommsFacilityList = string.IsNullOrEmpty(tripHeader.ServiceFacilitySet.PassengerCommsFacilityList) ? null : tripHeader.ServiceFacilitySet.PassengerCommsFacilityList,
                        SanitaryFacilityList = string.IsNullOrEmpty(tripHeader.ServiceFacilitySet.SanitaryFacilityList) ? null : tripHeader.ServiceFacilitySet.SanitaryFacilityList,
                        AccommodationFacilityList = string.IsNullOrEmpty(tripHeader.ServiceFacilitySet.AccommodationFacilityList) ? null : tripHeader.ServiceFacilitySet.AccommodationFacilityList,
                        LuggageCarriageFacilityList = string.IsNullOrEmpty(tripHeader.ServiceFacilitySet.LuggageCarriageFacilityList) ? null : tripHeader.ServiceFacilitySet.LuggageCarriageFacilityList,
                        ReservationFacilityList = string.IsNullOrEmpty(tripHeader.ServiceFacilitySet.ReservationFacilityList) ? null : tripHeader.ServiceFacilitySet.ReservationFacilityList
                    };

                    // get the earliest departure time
                    string departureTime = GetTimeSpanFromInt(network.TripTimes.First(tt => tt.TripHeaderId == tripHeader.TripHeaderId).ArrivalTime).ToString();

                    // Departure time text comes from TimeSpan.ToString, so 930 becomes "09:30:00".
                    // It uses the first trip time of the header in collection order, and First
                    // throws when the header has no trip times.
                    VehicleJourney vehicleJourney = new VehicleJourney()
                    {
                        DepartureTime = departureTime,
                        OperatingProfiles = GetOperatingProfileFromTripHeader(tripHeader),
                        LineRef = txcService.Lines.First().Id,
                        ServiceRef = txcService.ServiceCode ?? "",
                        JourneyPatternRef = string.Format("JP{0}", tripHeader.TripHeaderId),
                        Operationals = new List<Operational>()
                        {
                           new Operational
                           {
                               // Each journey gets one Operational holding its own assistance and
                               // facility data and an empty vehicle type list.
                               AssistanceService = assistanceService,
                               ServiceFacilitySet = serviceFacilitySet,
                               VehicleTypes = new List<Contract.VehicleType>()
                           }
                        },
                        VehicleJourneyCode = txc.VehicleJourneys.Count.ToString()
                    };

                    // VehicleJourneyCode was read from Count before this Add, so codes run "0",
                    // "1", "2" in insertion order.
                    txc.VehicleJourneys.Add(vehicleJourney);
                }
            }
        }

        /// <summary>
        /// Reads an integer in hhmm form.
        /// </summary>
        public static TimeSpan GetTimeSpanFromInt(int time)
        {
            // Pads to four digits, so 930 becomes "0930", giving 9 hours and 30 minutes.
            string hmTime = time.ToString("D4");
            // Hours are the first two characters and minutes are the rest, and TimeSpan carries
            // extra minutes over. 975 gives 9h 75m, which is 10:15. 12345 gives 12h 345m, which is
            // 17:45.
            return new TimeSpan(hours: Int16.Parse(hmTime.Substring(0, 2)), minutes: Int16.Parse(hmTime.Substring(2)), seconds: 0);
        }

        /// <summary>
        /// Expresses a trip's own date limits as non-operation ranges inside the service period,
        /// plus its weekday pattern.
        /// </summary>
        private List<OperatingProfile> GetOperatingProfileFromTripHeader(TripHeader tripHeader)
        {
            List<DateRange> dateRanges = new List<DateRange>();
            // trip starts later than the start date
            if (tripHeader.StartDate > startDate)
            {
                // The gap before the trip starts runs from the period start to the day before the
                // trip's StartDate. These comparisons include the time of day of the DateTime
                // values.
                dateRanges.Add(new DateRange(startDate, tripHeader.StartDate.AddDays(-1)));
            }
            // trip ends earlier than the end date
            if (tripHeader.EndDate < endDate)
            {
                // Example: a period from day 1 to 31 and a trip from day 10 to 20 give
                // non-operation ranges 1–9 and 21–31. A trip covering the whole period gives no
                // ranges.
                dateRanges.Add(new DateRange(tripHeader.EndDate.AddDays(1), endDate));
            }

            // RegularDayTypes is always present. SpecialDaysOperations is null when there are no
            // ranges, and otherwise holds one entry with every range in a single
            // DaysOfNonOperations list.
            OperatingProfile operatingProfile = new OperatingProfile()
            {
                RegularDayTypes = new List<RegularDayType>
                {
                    new RegularDayType()
                    {
                        DaysOfWeek = getDaysOfWeek(tripHeader.Monday, tripHeader.Tuesday, tripHeader.Wednesday, tripHeader.Thursday, tripHeader.Friday, tripHeader.Saturday, tripHeader.Sunday)
                    }
                },
                SpecialDaysOperations = dateRanges.Any()
                    ? new List<SpecialDayOperation>
                    {
                        new SpecialDayOperation()
                        {
                            DaysOfNonOperations = new List<OperatingDays>() { 
                                new OperatingDays()
                                {
                                    DateRanges = dateRanges
                                }
                            }
                        }
                    }
                    : null,
                DaysOfWeek = null,
                DaysOfOperations = null,
                DaysOfNonOperation = null
            };
            
            return new List<OperatingProfile>() { operatingProfile };
        }

        /// <summary>
        /// Builds a new set on each call. The default string comparer is case-sensitive, so "Bus"
        /// does not match "bus".
        /// </summary>
        public static System.Collections.Generic.HashSet<string> AllowedServiceModes()
        {
            return new HashSet<string>()
            {
                "air",
                "bus",
                "coach",
                "ferry",
                "metro",
                "rail",
                "tram",
                "underground"
            };
        }

        private string SetMode(Dictionary<string, string> modeMapper, string mode)
        {
            // A mapper entry takes priority and is lowercased, and its result is not checked
            // against the allowed modes.
            if (modeMapper != null && modeMapper.ContainsKey(mode))
            {
                return modeMapper[mode].ToLower();
            }
            else if (!AllowedServiceModes().Contains(mode))
            {
                // when mode for the current service is not in the allowed modes list return null
                return null;
            }
            else
            {
                return mode;
            }
        }

        // service description has the format “origin - destination”, taken from the towns of the first and last stop of the trip with the most trip times
        private string CreateServiceDescription()
        {
            // The description reads "origin town - destination town", based on the same trip
            // header with the most trip times that SetStandardServices uses.
            string description = String.Empty;
            // With no stops, the description is just " - ".
            if (network.Stops.Any())
            {
                // Throws if stops exist but there are no trip times, or if a trip time's stop id
                // has no matching stop.
                var tripHeaderIdWithMostTripTimes = network.TripTimes.ToList().GroupBy(tt => tt.TripHeaderId).OrderByDescending(g => g.Count()).First();

                Stop fromStop = network.Stops.First(s => s.StopId == tripHeaderIdWithMostTripTimes.First().StopId);
                Stop toStop = network.Stops.First(s => s.StopId == tripHeaderIdWithMostTripTimes.Last().StopId);
                // Picks the first stop that shares the start stop's Code, which may be an earlier
                // stop in the list rather than fromStop itself.
                var townFrom = network.Stops.FirstOrDefault(s => s.Code == fromStop.Code);
                if (townFrom == null)
                {
                    townFrom = network.Stops.First();
                }
                // If no stop shares the Code, the last stop of the network is used.
                var townTo = network.Stops.FirstOrDefault(s => s.Code == toStop.Code) ?? network.Stops.Last();

                // A null Town becomes an empty string when concatenated, so two null towns give "
                // - ".
                description = townFrom.Town + " - " + townTo.Town;
            }
            else
            {
                description = " - ";
            }

            return description;
        }

        /// <summary>
        /// Registers the operator in txc once and returns its reference code, for example "OId_ABC"
        /// for operator "ABC".
        /// </summary>
        private string CreateOperatorWithRef(string operatorId, List<Contract.CIF.Lite.OperatorAccessibilityBooking> operatorAccessibilityBookings)
        {
            string code = "OId_" + operatorId;

            // Creates the container when it or its Operators list is missing. This replaces the
            // whole Operator object, including its LicensedOperators list.
            if (txc.Operators?.Operators == null)
            {
                txc.Operators = new Operator()
                {
                    Operators = new List<OperatorOperator>(),
                    LicensedOperators = new List<OperatorLicensedOperator>()
                };
            }

            // Stays null when the source has no booking list. An empty source list gives an empty
            // list instead.
            List<AccessibilityBooking> accessibilityBookings = null;
            if (operatorAccessibilityBookings != null)
            {
                accessibilityBookings = new List<AccessibilityBooking>();
                foreach (Contract.CIF.Lite.OperatorAccessibilityBooking oab in operatorAccessibilityBookings)
                {
                    accessibilityBookings.Add(
                        new AccessibilityBooking()
                        {
                            WheelchairBookingRequired = string.IsNullOrEmpty(oab.WheelchairBookingRequired) ? null : oab.WheelchairBookingRequired,
                            BookingMethod = string.IsNullOrEmpty(oab.BookingMethod) ? null : oab.BookingMethod,
                            BookingUrl = string.IsNullOrEmpty(oab.BookingUrl) ? null : oab.BookingUrl,
                            Note = string.IsNullOrEmpty(oab.Note) ? null : oab.Note,
                            ContactTelephoneNumber = string.IsNullOrEmpty(oab.ContactTelephoneNumber?.TelNationalNumber) ? null : oab.ContactTelephoneNumber,
                        });
                }
            }

            // Adds the operator only when the code is new. If it already exists, the bookings
            // built above are not attached.
            if (!txc.Operators.Operators.Any(o => o.Id == code))
            {
                txc.Operators.Operators.Add(new OperatorOperator()
                {
                    Id = code,
                    OperatorCode = operatorId,
                    OperatorShortName = operatorId,
                    NationalOperatorCode = operatorId,
                    AccessibilityBookings = accessibilityBookings,
                });
            }

            // Returned even when the operator was already registered, so repeated calls give the
            // same reference.
            return code;
        }
    }
}
