/*
 * Converts a TransXChange document into a list of QS vehicle-journey records, each holding a
 * header line, an ordered run of stop lines, exception lines and note lines. Create walks each
 * service and the journeys that refer to it, resolves each journey's pattern, and passes the
 * pieces to SetQSHeader, SetStops, SetQELines and SetQNLines. Bank-holiday names in operating
 * profiles become dates through a name-to-date table, which the parameterless constructor builds
 * for the current year or the caller supplies. Create stores its document in a field that
 * SetQSHeader reads, so headers are only built inside a Create call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Contract.Extensions;
using Privora.IO.Contract.Model;
using Privora.IO.Library;

namespace Privora.IO.Core.Helper.TXCToCIF
{
    public class QSConverter
    {
        /// <summary>
        /// Maps a bank-holiday name to its date, already formatted as a "dd/MM/yy" string.
        /// SetQELines looks names up here by key whenever an operating profile marks that holiday.
        /// </summary>
        private readonly Dictionary<string, string> _bankHolydays;
        /// <summary>
        /// Set at the start of each Create call and read by SetQSHeader to find operators. Each new
        /// Create call replaces it.
        /// </summary>
        private TransXChange _txc;

        /// <summary>
        /// Per-year Easter table keyed by calendar year. Each year holds only a GoodFriday entry;
        /// the constructor derives EasterMonday from it by adding three days.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, DateTime>> _easterkHolydaysPerYear =
            new Dictionary<int, Dictionary<string, DateTime>>()
            {
                {
                    2014, new Dictionary<string, DateTime>()
                        {{"GoodFriday", new DateTime(2014, 04, 06)}
                    }
                },

                {
                    2015, new Dictionary<string, DateTime>()
                        {{"GoodFriday", new DateTime(2015, 04, 03)}
                    }
                },

                {
                    2016, new Dictionary<string, DateTime>()
                        {{"GoodFriday", new DateTime(2016, 03, 25)}
                    }
                },

                {
                    2017, new Dictionary<string, DateTime>()
                        {{"GoodFriday", new DateTime(2017, 04, 14)}
                    }
                },

                {
                    2018, new Dictionary<string, DateTime>()
                        {{"GoodFriday", new DateTime(2018, 03, 30)}
                    }
                },
                {
                    2019, new Dictionary<string, DateTime>()
                        {{"GoodFriday", new DateTime(2019, 04, 19)}
                    }
                },
                {
                    2020, new Dictionary<string, DateTime>()
                        {{"GoodFriday", new DateTime(2020, 04, 10)}
                    }
                },
            };

         /// <summary>
         /// Builds the holiday table for the year of the machine clock at construction time. An
         /// instance made in one year keeps that year's dates even if it is used after the year
         /// changes.
         /// </summary>
         public QSConverter()
        {
            // Fixed-date holidays use the current year directly, Monday holidays come from
            // DateTimeHelper's first- or last-Monday-of-month helpers, and Good Friday and Easter
            // Monday are two days before and one day after the computed Easter Sunday. Both
            // late-summer keys are filled with the same date, so either name in a profile resolves
            // to the same day.
            _bankHolydays = new Dictionary<string, string>
            {
                {"NewYearsDayHoliday", new DateTime(DateTime.Now.Year, 1, 2).ToString("dd/MM/yy")},
                {"NewYearsDay", new DateTime(DateTime.Now.Year, 1, 1).ToString("dd/MM/yy")},
                {"MayDay", DateTimeHelper.GetFirstMondayInMonth(DateTime.Now.Year, 5).ToString("dd/MM/yy")},
                {"SpringBank", DateTimeHelper.GetLastMondayInMonth(DateTime.Now.Year, 5).ToString("dd/MM/yy")},
                {
                    "LateSummerHolidayNotScotland",
                    DateTimeHelper.GetLastMondayInMonth(DateTime.Now.Year, 8).ToString("dd/MM/yy")
                },
                {
                    "LateSummerBankHolidayNotScotland",
                    DateTimeHelper.GetLastMondayInMonth(DateTime.Now.Year, 8).ToString("dd/MM/yy")
                },
                {"ChristmasDay", new DateTime(DateTime.Now.Year, 12, 25).ToString("dd/MM/yy")},
                {"BoxingDay", new DateTime(DateTime.Now.Year, 12, 26).ToString("dd/MM/yy")},
                {"GoodFriday", DateTimeHelper.EasterSunday(DateTime.Now.Year).AddDays(-2).ToString("dd/MM/yy")},
                {"EasterMonday", DateTimeHelper.EasterSunday(DateTime.Now.Year).AddDays(1).ToString("dd/MM/yy")}
            };
            // Only years present in the Easter table replace the computed defaults. For any other
            // year those defaults stay in place.
            if (_easterkHolydaysPerYear.Keys.Contains(DateTime.Now.Year))
            {
                // Good Friday is taken from the table for the current year, replacing the computed
                // value.
                _bankHolydays["GoodFriday"] = _easterkHolydaysPerYear[DateTime.Now.Year]["GoodFriday"].ToString("dd/MM/yy");
                // Easter Monday is Good Friday plus three days, counted from the same table entry
                // instead of from the computed Easter Sunday.
                _bankHolydays["EasterMonday"] = _easterkHolydaysPerYear[DateTime.Now.Year]["GoodFriday"].AddDays(3).ToString("dd/MM/yy");
            }
        }

        /// <summary>
        /// Uses the caller's dictionary as the holiday table. It must hold every key that
        /// SetQELines looks up for the holidays the profiles mention; a missing key throws inside
        /// SetQELines, which then returns only the lines collected before the failure.
        /// </summary>
        public QSConverter(Dictionary<string, string> bankHolydays)
        {
            _bankHolydays = bankHolydays;
        }

        /// <summary>
        /// Returns the converted journeys paired with a list of error strings. A journey whose
        /// pattern can't be found in its service's first standard service produces no record and is
        /// skipped.
        /// </summary>
        public Tuple<List<QsVehicleJourney>, List<string>> Create(TransXChange txc,
            string defaultVehicleType = "Coach")
        {
            // Stored before any header is built, because SetQSHeader reads operators from this
            // field and not from a parameter.
            _txc = txc;
            var errors = new List<string>();
            var csvFileTabData = new List<QsVehicleJourney>();
            // Counts only journeys that produce a record, so identifiers run 1, 2, 3 with no gaps
            // even when journeys are skipped.
            int journeyIndex = 0;

            foreach (var service in txc.Services)
            {
                foreach (var journey in txc.VehicleJourneys.Where(j => j.ServiceRef == service.ServiceCode))
                {
                    // A journey whose VehicleJourneyRef matches its own PrivateCode or
                    // VehicleJourneyCode is its own production journey. Otherwise the referenced
                    // journey is looked up by either code, so a journey that only points at
                    // another one borrows that journey's pattern. If no journey matches, the
                    // result is null and the journey's own pattern is used.
                    var productionJourney =
                        (journey.PrivateCode == journey.VehicleJourneyRef ||
                         journey.VehicleJourneyCode == journey.VehicleJourneyRef)
                            ? journey
                            : txc.VehicleJourneys.FirstOrDefault(j => j.PrivateCode == journey.VehicleJourneyRef ||
                                                                          j.VehicleJourneyCode ==
                                                                          journey.VehicleJourneyRef);

                    var journeyPatternRef = productionJourney != null
                        ? productionJourney.JourneyPatternRef
                        : journey.JourneyPatternRef;
                    // Only the first standard service of the service is searched, so patterns held
                    // in any later standard service are not found here.
                    var jp = service.StandardServices.First().JourneyPatterns.FirstOrDefault(jpat => jpat.Id == journeyPatternRef);

                    if (jp != null)
                    {
                        journeyIndex++;
                        // Each part is built on its own: stop times start from the journey's own
                        // departure time, and exception lines come from the journey's operating
                        // profiles when it has any, otherwise from the service's profiles.
                        QsVehicleJourney qsVehicleJourneyLineDetails = new QsVehicleJourney()
                        {
                            Header = SetQSHeader(journeyIndex, service, journey, jp, defaultVehicleType),
                            Stops = SetStops(Convert.ToDateTime(journey.DepartureTime), jp, journey.StartDeadRun?.ToArray(), journey.EndDeadRun?.ToArray(),
                                txc.JourneyPatternSections),
                            ExceptionLines = SetQELines(journey.OperatingProfiles.IsNotNullOrEmpty() ? journey.OperatingProfiles : service.OperatingProfiles),
                            Notes = SetQNLines(journey)
                        };
 
                        csvFileTabData.Add(qsVehicleJourneyLineDetails);
                    }
                }
            }
            return new Tuple<List<QsVehicleJourney>, List<string>>(csvFileTabData, errors);
        }

        /// <summary>
        /// Builds the header for one journey: operator code, journey number, operating period,
        /// working days, bank-holiday flag, route number, vehicle type and direction. It relies on
        /// _txc having been set by Create.
        /// </summary>
        private QSLine SetQSHeader(int jIndex, Service service, VehicleJourney journey,
            JourneyPattern journeyPattern, string defaultVehicleType)
        {
            var header = new QSLine
            {
                Type = CIFLineType.QS,
                TransactionType = 'N'
            };

            // Operators are matched by Id against the service's RegisteredOperatorRef. The
            // national operator code is preferred; if it is empty the plain operator code is used,
            // and with no matching operator the field is an empty string.
            var operators = _txc.Operators.Operators?.Where(o => o.Id == service.RegisteredOperatorRef).ToArray();
            header.Operator = operators.IsNotNullOrEmpty()
                ? !string.IsNullOrEmpty(operators.First().NationalOperatorCode)
                    ? operators.First().NationalOperatorCode
                    : operators.First().OperatorCode
                : string.Empty;

            header.JourneyIdentifier = jIndex.ToString();

            // Only the first operating period is used. With no end date, the end of operation is
            // set to the fixed value shown, so the period stays open.
            if (service != null && service.OperatingPeriods.IsNotNullOrEmpty())
            {
                header.StartDateOfOperation = Convert.ToDateTime(service.OperatingPeriods.First().StartDate);
                header.EndDateOfOperation = service.OperatingPeriods.First().EndDate != null
                    ? Convert.ToDateTime(service.OperatingPeriods.First().EndDate)
                    : new DateTime(9999, 1, 1);
            }

            // Runs before the route and vehicle fields are set, but touches only the day fields
            // and the bank-holiday flag of the header.
            SetWorkingDays(service, header, journey);

            if (service != null)
            {
                // The route number is the first line's name up to the first '|', so "X5|Express"
                // gives "X5"; a name without '|' is used whole.
                var lineName = service.Lines.First().LineName;
                header.RouteNumberId = lineName.Contains("|")
                    ? lineName.Substring(0, lineName.IndexOf("|", StringComparison.Ordinal))
                    : lineName;
            }

            header.VehicleType = SetVehicleType(service, journey, defaultVehicleType);

            // A missing direction becomes U. Any other value is parsed by name, ignoring case,
            // into TXCDirection and then mapped with ToCIFDirection; a value that is not a
            // TXCDirection name makes Enum.Parse throw.
            header.RouteDirection = string.IsNullOrEmpty(journeyPattern.Direction)
                ? CIFDirection.U
                : ((TXCDirection)Enum.Parse(typeof (TXCDirection), journeyPattern.Direction, true)).ToCIFDirection();
            return header;
        }

        /// <summary>
        /// Picks the vehicle type by precedence: the journey's first operational vehicle type code,
        /// then the service-level type if the journey gave only the default, and finally
        /// Service.Mode over everything. For example, a journey with no operationals and default
        /// "Coach", on a service with no Mode but a pattern listing code "DD", ends as "DD".
        /// </summary>
        private static string SetVehicleType(Service service, VehicleJourney journey, string defaultVehicleType)
        {
            // Only the first operational and its first vehicle type are read; if either is missing
            // the default is used.
            var vehicleType = journey.Operationals.IsNotNullOrEmpty()
                ? journey.Operationals.First().VehicleTypes.IsNotNullOrEmpty()
                    ? journey.Operationals.First().VehicleTypes.First().VehicleTypeCode
                    : defaultVehicleType
                : defaultVehicleType;

            // Override VehicleJourney with Service Vehicle Type
            vehicleType = vehicleType ?? defaultVehicleType;
            if (service != null)
            {
                string serviceVehicleType = GetServiceVehicleType(service);
                // The service type replaces the value only when it still equals the default, so a
                // journey's own non-default code survives this step. A journey code that happens
                // to equal the default is treated the same as no code.
                if (vehicleType.Equals(defaultVehicleType) && !string.IsNullOrEmpty(serviceVehicleType))
                {
                    vehicleType = serviceVehicleType;
                }
                // Override all with Service.Mode when available
                if (!(string.IsNullOrEmpty(service.Mode)))
                {
                    // Service.Mode wins over both journey and service vehicle types whenever it is
                    // set.
                    vehicleType = service.Mode;
                }
            }

            return vehicleType;
        }

        /// <summary>
        /// Fills the day fields from the service's first operating profile, then lets the journey's
        /// first operating profile overwrite them. A HolidaysOnly marker on either regular day type
        /// sets the bank-holiday flag to B; neither step ever clears it.
        /// </summary>
        private static void SetWorkingDays(Service service, QSLine header, VehicleJourney journey)
        {
            // take from Service
            WeekDays weekDays = null;
            // From the service only the first regular day type of the first profile and its first
            // days-of-week entry are used.
            if (service.OperatingProfiles.IsNotNullOrEmpty())
            {
                var serviceRegularDayType =
                    service.OperatingProfiles.First().RegularDayTypes.FirstOrDefault();
                if (serviceRegularDayType != null)
                {
                    weekDays = serviceRegularDayType.DaysOfWeek.FirstOrDefault();
                }
                if (weekDays != null)
                {
                    SetRegularDays(header, weekDays);
                }
                else
                {
                    // With no days of week on the service profile, the day mask is cleared to all
                    // zeros.
                    header.ChangeLineByIndex(29, "0000000");
                }
                if (serviceRegularDayType?.HolidaysOnly != null)
                {
                    header.BankHoliday = CIFBankHolidayType.B;
                }
            }

            // take from VehicleJourney and overrides Service WeekDays
            if (journey.OperatingProfiles.IsNotNullOrEmpty())
            {
                // The journey step mirrors the service step but also falls back to the days of
                // week held directly on the profile.
                var journeyRegularDayType =
                    journey.OperatingProfiles.First().RegularDayTypes.FirstOrDefault();
                // Reset so that days found on the service do not count as found on the journey.
                weekDays = null;
                if (journeyRegularDayType != null)
                {
                    // If the journey profile has no regular day type, the profile's own days of
                    // week are used below.
                    weekDays = journeyRegularDayType.DaysOfWeek?.FirstOrDefault();
                }

                if (weekDays != null)
                {
                    SetRegularDays(header, weekDays);
                }
                else
                {
                    var operatingProfile = journey.OperatingProfiles.FirstOrDefault();
                    if (operatingProfile != null)
                    {
                        weekDays = operatingProfile.DaysOfWeek?.FirstOrDefault();
                    }

                    if (weekDays != null)
                    {
                        SetRegularDays(header, weekDays);
                    }
                    else
                    {
                        // Only when no day has been assigned yet is the mask zeroed, so days taken
                        // from the service stay when the journey profile names none.
                        if (!header.IsWorkingDaysAssigned)
                            header.ChangeLineByIndex(29, "0000000");
                    }
                }

                if (journeyRegularDayType?.HolidaysOnly != null)
                {
                    header.BankHoliday = CIFBankHolidayType.B;
                }
            }
        }

        /// <summary>
        /// Writes the day mask and the matching seven flags from one days-of-week entry. Index 29
        /// to 35 track Monday to Sunday, as the flag set beside each write shows.
        /// </summary>
        private static void SetRegularDays(QSLine header, WeekDays regularDayTypes)
        {
            // Starts from all zeros so nothing from an earlier call on the same header survives.
            header.ChangeLineByIndex(29, "0000000");

            // Group patterns are tried in this order and only the first one present applies.
            // Single-day flags below are then applied on top of it.
            if (regularDayTypes.MondayToFriday != null)
            {
                header.ChangeLineByIndex(29, "1111100");
                header.IsOperatesOnMonday = true;
                header.IsOperatesOnTuesday = true;
                header.IsOperatesOnWednesday = true;
                header.IsOperatesOnThursday = true;
                header.IsOperatesOnFriday = true;
                header.IsOperatesOnSaturday = false;
                header.IsOperatesOnSunday = false;
            }
            else if (regularDayTypes.MondayToSaturday != null)
            {
                header.ChangeLineByIndex(29, "1111110");
                header.IsOperatesOnMonday = true;
                header.IsOperatesOnTuesday = true;
                header.IsOperatesOnWednesday = true;
                header.IsOperatesOnThursday = true;
                header.IsOperatesOnFriday = true;
                header.IsOperatesOnSaturday = true;
                header.IsOperatesOnSunday = false;
            }
            else if (regularDayTypes.MondayToSunday != null)
            {
                header.ChangeLineByIndex(29, "1111111");
                header.IsOperatesOnMonday = true;
                header.IsOperatesOnTuesday = true;
                header.IsOperatesOnWednesday = true;
                header.IsOperatesOnThursday = true;
                header.IsOperatesOnFriday = true;
                header.IsOperatesOnSaturday = true;
                header.IsOperatesOnSunday = true;
            }
            else if (regularDayTypes.NotSaturday != null)
            {
                header.ChangeLineByIndex(29, "1111101");
                header.IsOperatesOnMonday = true;
                header.IsOperatesOnTuesday = true;
                header.IsOperatesOnWednesday = true;
                header.IsOperatesOnThursday = true;
                header.IsOperatesOnFriday = true;
                header.IsOperatesOnSaturday = false;
                header.IsOperatesOnSunday = true;
            }
            else if (regularDayTypes.Weekend != null)
            {
                header.ChangeLineByIndex(29, "0000011");
                header.IsOperatesOnMonday = false;
                header.IsOperatesOnTuesday = false;
                header.IsOperatesOnWednesday = false;
                header.IsOperatesOnThursday = false;
                header.IsOperatesOnFriday = false;
                header.IsOperatesOnSaturday = true;
                header.IsOperatesOnSunday = true;
            }

            // Each day's "on" check is followed by its "Not" check, so when an entry names both,
            // the day ends switched off. For example MondayToFriday with Saturday gives "1111110",
            // and Weekend with NotSunday gives "0000010".
            if (regularDayTypes.Monday != null)
            {
                header.IsOperatesOnMonday = true;
                header.ChangeLineByIndex(29, '1');
            }
            if (regularDayTypes.NotMonday != null)
            {
                header.IsOperatesOnMonday = false;
                header.ChangeLineByIndex(29, '0');
            }
            if (regularDayTypes.Tuesday != null)
            {
                header.IsOperatesOnTuesday = true;
                header.ChangeLineByIndex(30, '1');
            }
            if (regularDayTypes.NotTuesday != null)
            {
                header.IsOperatesOnTuesday = false;
                header.ChangeLineByIndex(30, '0');
            }
            if (regularDayTypes.Wednesday != null)
            {
                header.IsOperatesOnWednesday = true;
                header.ChangeLineByIndex(31, '1');
            }
            if (regularDayTypes.NotWednesday != null)
            {
                header.IsOperatesOnWednesday = false;
                header.ChangeLineByIndex(31, '0');
            }

            if (regularDayTypes.Thursday != null)
            {
                header.IsOperatesOnThursday = true;
                header.ChangeLineByIndex(32, '1');
            }
            if (regularDayTypes.NotThursday != null)
            {
                header.IsOperatesOnThursday = false;
                header.ChangeLineByIndex(32, '0');
            }
            if (regularDayTypes.Friday != null)
            {
                header.IsOperatesOnFriday = true;
                header.ChangeLineByIndex(33, '1');
            }
            if (regularDayTypes.NotFriday != null)
            {
                header.IsOperatesOnFriday = false;
                header.ChangeLineByIndex(33, '0');
            }
            if (regularDayTypes.Saturday != null)
            {
                header.IsOperatesOnSaturday = true;
                header.ChangeLineByIndex(34, '1');
            }
            if (regularDayTypes.NotSaturday != null)
            {
                header.IsOperatesOnSaturday = false;
                header.ChangeLineByIndex(34, '0');
            }
            if (regularDayTypes.Sunday != null)
            {
                header.IsOperatesOnSunday = true;
                header.ChangeLineByIndex(35, '1');
            }
            if (regularDayTypes.NotSunday != null)
            {
                header.IsOperatesOnSunday = false;
                header.ChangeLineByIndex(35, '0');
            }
        }

        /// <summary>
        /// Turns a journey pattern's timing links into stop lines: one origin line, intermediate
        /// lines and one terminal line, with times counted forward from startingTime. Dead runs
        /// trim the links at the start and end, and a stop's wait time delays departure on the
        /// following link.
        /// </summary>
        public static List<BaseQSStop> SetStops(DateTime startingTime, JourneyPattern jp,
            ShortWorking[] startDeadRun, ShortWorking[] endDeadRun,
            IEnumerable<JourneyPatternSection> jps)
        {
            var result = new List<BaseQSStop>();
            double minutesBeforeTheStop = 0;
            var waitingTimeForTimeStop = 0;

            // Collects the timing links of every referenced section, in the order the pattern
            // lists its sections, and sorts them by the sequence number of each link's first From.
            // The number is parsed as a 16-bit integer, so a sequence number that isn't numeric or
            // is outside that range throws.
            var journeyPatternTimingLink =
                jp.JourneyPatternSectionRefs.Select(jpsr => jpsr.Value)
                    .SelectMany(jPatR => jps.Where(jPatRef => jPatRef.Id == jPatR), (jPatR, tl) => new {jPatR, tl})
                    .SelectMany(a => a.tl.JourneyPatternTimingLinks, (a, item) => item)
                    .OrderBy(l => Convert.ToInt16(l.Froms.First().SequenceNumber)).ToList();

            // Without dead runs the whole list is kept. A start dead run moves the first kept link
            // to the one it references, and an end dead run makes the referenced link the last one
            // kept.
            int start = 0;
            int end = journeyPatternTimingLink.Count;
            if (startDeadRun != null)
            {
                if (startDeadRun.IsNotNullOrEmpty())
                {
                    start = journeyPatternTimingLink.IndexOf(
                        journeyPatternTimingLink.FirstOrDefault(
                            l => l.Id == startDeadRun.First().JourneyPatternTimingLinkRef));
                }
            }
            if (endDeadRun != null)
            {
                if (endDeadRun.IsNotNullOrEmpty())
                {
                    end = journeyPatternTimingLink.IndexOf(
                        journeyPatternTimingLink.FirstOrDefault(
                            l => l.Id == endDeadRun.First().JourneyPatternTimingLinkRef));
                }
            }
            // The count is one more than the span so the end link itself is kept. With no end dead
            // run, end is the list length and the count exceeds the list by one, which Take simply
            // clamps; six links give a count of seven and all six are kept.
            int count = (end - start) + 1;

            journeyPatternTimingLink = journeyPatternTimingLink.Skip(start).Take(count).ToList();

            foreach (var line in journeyPatternTimingLink)
            {
                var from = line.Froms.First();
                var to = line.Tos.First();
                {
                    // time is the arrival at the link's From stop; timeWithTiming adds the wait
                    // carried from the previous link and is the departure.
                    DateTime time = startingTime.AddMinutes(minutesBeforeTheStop);
                    DateTime timeWithTiming = startingTime.AddMinutes(minutesBeforeTheStop + waitingTimeForTimeStop);

                    // Run time plus the previous stop's wait moves the clock to arrival at the To
                    // stop. For example, starting at 08:00 with A to B running 5 minutes and B
                    // waiting 2, then B to C running 10: A departs 08:00, B arrives 08:05 and
                    // departs 08:07, and C arrives 08:17.
                    minutesBeforeTheStop += line.RunTime.ToMinutes() + waitingTimeForTimeStop;
                    // The To stop's wait is remembered for the next link, where it becomes the
                    // departure delay at that same stop; a stop with no wait resets it to zero.
                    if (!string.IsNullOrEmpty(to.WaitTime))
                        int.TryParse(to.WaitTime.ToMinutes().ToString(), out waitingTimeForTimeStop);
                    else
                    {
                        waitingTimeForTimeStop = 0;
                    }
                    // The last link writes two lines: its From stop and the terminal To stop. A
                    // single-link journey writes its From as an origin line instead of an
                    // intermediate one, since no earlier origin exists.
                    if (line == journeyPatternTimingLink.Last())
                    {
                        //Last line from Stop
                        if (journeyPatternTimingLink.Count == 1)
                        {
                            result.Add(new QOLine(from.StopPointRef, timeWithTiming, "   ",
                                TXCtoCIFHelper.TPIConverter(from.TimingStatus),
                                CIFFareStageIndicator.F1));
                        }
                        else
                        {
                            result.Add(new QILine(from.StopPointRef, time, timeWithTiming,
                                from.Activity.ToCIFActivity(), "   ", TXCtoCIFHelper.TPIConverter(from.TimingStatus),
                                CIFFareStageIndicator.F1));
                        }
                        //Second line is for terminal Stop
                        if (!string.IsNullOrEmpty(to.WaitTime))
                            int.TryParse(to.WaitTime, out waitingTimeForTimeStop);
                        else
                        {
                            waitingTimeForTimeStop = 0;
                        }
                        // The terminal time is the arrival at the last To stop, with no wait
                        // added.
                        timeWithTiming = startingTime.AddMinutes(minutesBeforeTheStop);
                        result.Add(new QTLine(to.StopPointRef, timeWithTiming, "   ",
                            TXCtoCIFHelper.TPIConverter(to.TimingStatus),
                            CIFFareStageIndicator.F1));
                    }
                    //First line just output a "Origin Stop"
                    else if (line == journeyPatternTimingLink.First() && !result.IsNotNullOrEmpty())
                    {
                        result.Add(new QOLine(from.StopPointRef, timeWithTiming, "   ",
                            TXCtoCIFHelper.TPIConverter(from.TimingStatus),
                            CIFFareStageIndicator.F1));
                    }
                    else
                    {
                        // Every link between the first and the last writes its From stop as an
                        // intermediate line with both arrival and departure times.
                        result.Add(new QILine(from.StopPointRef, time, timeWithTiming, from.Activity.ToCIFActivity(),
                            "   ", TXCtoCIFHelper.TPIConverter(from.TimingStatus),
                            CIFFareStageIndicator.F1));
                    }
                }
            }

            return result;
        }

         /// <summary>
         /// Exception lines come from special days first, then bank holidays. Non-operation entries
         /// use the NotOperate code and operation entries use Operate. Null collections count as
         /// empty.
         /// </summary>
         private List<QELine> SetQELines(IEnumerable<OperatingProfile> operatingProfiles)
        {
            // Holiday lines use the same formatted date as both start and end, so each covers one
            // day.
            var result = new List<QELine>();

            try
            {
                // Profiles are handled in order, and within each profile special-day lines come
                // before bank-holiday lines, which keeps the output order stable for the same
                // input.
                foreach (var operatingProfile in operatingProfiles.OrEmptyIfNull())
                {
                    foreach (var specialDayOperations in operatingProfile.SpecialDaysOperations.OrEmptyIfNull())
                    {
                        result.AddRange(
                            specialDayOperations.DaysOfNonOperations.OrEmptyIfNull()
                                .SelectMany(dnop => dnop.DateRanges.OrEmptyIfNull(),
                                    (dnop, dr) => new QELine(dr.StartDate, dr.EndDate, CIFQEOperationCode.NotOperate)));
                        result.AddRange(
                            specialDayOperations.DaysOfOperations.OrEmptyIfNull()
                                .SelectMany(dop => dop.DateRanges.OrEmptyIfNull(),
                                    (dop, dr) => new QELine(dr.StartDate, dr.EndDate, CIFQEOperationCode.Operate)));
                    }
                    foreach (var bankHolidayOperations in operatingProfile.BankHolidayOperations.OrEmptyIfNull())
                    {
                        foreach (var daysOfNonOperation in bankHolidayOperations.DaysOfNonOperations.OrEmptyIfNull())
                        {
                            // Each named holiday present on the entry adds one line, looked up by
                            // name in the holiday table, in the fixed order written here. Explicit
                            // date ranges on the same entry are added after the named holidays.
                            if (daysOfNonOperation.BoxingDay != null)
                            {
                                result.Add(new QELine(_bankHolydays["BoxingDay"], _bankHolydays["BoxingDay"], CIFQEOperationCode.NotOperate));
                            }
                            if (daysOfNonOperation.ChristmasDay != null)
                            {
                                result.Add(new QELine(_bankHolydays["ChristmasDay"], _bankHolydays["ChristmasDay"], CIFQEOperationCode.NotOperate));
                            }
                            if (daysOfNonOperation.EasterMonday != null)
                            {
                                result.Add(new QELine(_bankHolydays["EasterMonday"], _bankHolydays["EasterMonday"], CIFQEOperationCode.NotOperate));
                            }
                            if (daysOfNonOperation.GoodFriday != null)
                            {
                                result.Add(new QELine(_bankHolydays["GoodFriday"], _bankHolydays["GoodFriday"], CIFQEOperationCode.NotOperate));
                            }
                            if (daysOfNonOperation.LateSummerHolidayNotScotland != null)
                            {
                                result.Add(new QELine(_bankHolydays["LateSummerHolidayNotScotland"], _bankHolydays["LateSummerHolidayNotScotland"], CIFQEOperationCode.NotOperate));
                            }
                            if (daysOfNonOperation.LateSummerBankHolidayNotScotland != null)
                            {
                                result.Add(new QELine(_bankHolydays["LateSummerBankHolidayNotScotland"], _bankHolydays["LateSummerBankHolidayNotScotland"], CIFQEOperationCode.NotOperate));
                            }
                            if (daysOfNonOperation.MayDay != null)
                            {
                                result.Add(new QELine(_bankHolydays["MayDay"], _bankHolydays["MayDay"], CIFQEOperationCode.NotOperate));
                            }
                            if (daysOfNonOperation.NewYearsDayHoliday != null)
                            {
                                result.Add(new QELine(_bankHolydays["NewYearsDayHoliday"], _bankHolydays["NewYearsDayHoliday"], CIFQEOperationCode.NotOperate));
                            }
                            if (daysOfNonOperation.NewYearsDay != null)
                            {
                                result.Add(new QELine(_bankHolydays["NewYearsDay"], _bankHolydays["NewYearsDay"], CIFQEOperationCode.NotOperate));
                            }
                            if (daysOfNonOperation.SpringBank != null)
                            {
                                result.Add(new QELine(_bankHolydays["SpringBank"], _bankHolydays["SpringBank"], CIFQEOperationCode.NotOperate));
                            }
                            result.AddRange(
                                daysOfNonOperation.DateRanges.OrEmptyIfNull()
                                    .Select(dr => new QELine(dr.StartDate, dr.EndDate, CIFQEOperationCode.NotOperate)));
                        }
                        foreach (var daysOfOperation in bankHolidayOperations.DaysOfOperations.OrEmptyIfNull())
                        {
                            if (daysOfOperation.BoxingDay != null)
                            {
                                result.Add(new QELine(_bankHolydays["BoxingDay"], _bankHolydays["BoxingDay"], CIFQEOperationCode.Operate));
                            }
                            if (daysOfOperation.ChristmasDay != null)
                            {
                                result.Add(new QELine(_bankHolydays["ChristmasDay"], _bankHolydays["ChristmasDay"], CIFQEOperationCode.Operate));
                            }
                            if (daysOfOperation.EasterMonday != null)
                            {
                                result.Add(new QELine(_bankHolydays["EasterMonday"], _bankHolydays["EasterMonday"], CIFQEOperationCode.Operate));
                            }
                            if (daysOfOperation.GoodFriday != null)
                            {
                                result.Add(new QELine(_bankHolydays["GoodFriday"], _bankHolydays["GoodFriday"], CIFQEOperationCode.Operate));
                            }
                            if (daysOfOperation.LateSummerHolidayNotScotland != null)
                            {
                                result.Add(new QELine(_bankHolydays["LateSummerHolidayNotScotland"], _bankHolydays["LateSummerHolidayNotScotland"], CIFQEOperationCode.Operate));
                            }
                            if (daysOfOperation.MayDay != null)
                            {
                                result.Add(new QELine(_bankHolydays["MayDay"], _bankHolydays["MayDay"], CIFQEOperationCode.Operate));
                            }
                            if (daysOfOperation.NewYearsDayHoliday != null)
                            {
                                result.Add(new QELine(_bankHolydays["NewYearsDayHoliday"], _bankHolydays["NewYearsDayHoliday"], CIFQEOperationCode.Operate));
                            }
                            if (daysOfOperation.NewYearsDay != null)
                            {
                                result.Add(new QELine(_bankHolydays["NewYearsDay"], _bankHolydays["NewYearsDay"], CIFQEOperationCode.Operate));
                            }
                            if (daysOfOperation.SpringBank != null)
                            {
                                result.Add(new QELine(_bankHolydays["SpringBank"], _bankHolydays["SpringBank"], CIFQEOperationCode.Operate));
                            }
                            result.AddRange(
                                daysOfOperation.DateRanges.OrEmptyIfNull().Select(
                                    dr => new QELine(dr.StartDate, dr.EndDate, CIFQEOperationCode.Operate)));
                        }
                    }
                }
            }
            catch
            {}

            return result;
        }

        /// <summary>
        /// Turns the journey's notes into note lines, keeping the first of any notes whose line
        /// text is identical. A journey with no notes gives an empty list.
        /// </summary>
        private static List<QNLine> SetQNLines(VehicleJourney journey)
        {
            var result = new List<QNLine>();

            if (journey.Notes != null)
                foreach (var note in journey.Notes)
                {
                    var qnLine = new QNLine(note.Code, note.Text);
                    // Duplicates are judged on the built line text, not on the note code alone, so
                    // two notes differing only in text both stay.
                    if (result.Any(r => r.Line == qnLine.Line)) continue;
                    result.Add(qnLine);
                }

            return result;
        }

        /// <summary>
        /// Finds a vehicle type at service level: Service.Mode if set, otherwise the first
        /// non-empty vehicle type code found across all journey patterns of all standard services.
        /// Returns an empty string when nothing is found at any level.
        /// </summary>
        private static string GetServiceVehicleType(Service service)
        {
            if (!string.IsNullOrEmpty(service.Mode))
                return service.Mode;

            // Each level is checked before flattening, so a service with no standard services,
            // patterns, operationals or vehicle types returns empty early.
            if (service.StandardServices == null || !service.StandardServices.IsNotNullOrEmpty())
                return string.Empty;
            if (service.StandardServices.All(s => s.JourneyPatterns == null || !s.JourneyPatterns.IsNotNullOrEmpty()))
                return string.Empty;

            // Patterns from every standard service are gathered in their listed order, so the
            // first code found belongs to the earliest pattern that has one.
            List<JourneyPattern> jps = new List<JourneyPattern>();
            service.StandardServices.ForEach(s =>
            {
                if (s.JourneyPatterns != null && s.JourneyPatterns.IsNotNullOrEmpty()) jps.AddRange(s.JourneyPatterns);
            });

            if (jps.All(j => j.Operationals == null || !j.Operationals.IsNotNullOrEmpty()))
                return string.Empty;

            List<Operational> operationals = new List<Operational>();
            jps.ForEach(j =>
            {
                if (j.Operationals != null && j.Operationals.IsNotNullOrEmpty()) operationals.AddRange(j.Operationals);
            });

            if (operationals.All(o => o.VehicleTypes == null || !o.VehicleTypes.IsNotNullOrEmpty()))
                return string.Empty;

            List<VehicleType> vehicleTypes = new List<VehicleType>();
            operationals.ForEach(o =>
            {
                if (o.VehicleTypes != null && o.VehicleTypes.IsNotNullOrEmpty()) vehicleTypes.AddRange(o.VehicleTypes);
            });

            // Vehicle types with an empty code are passed over, so a later type with a code can
            // still be chosen.
            var vehicleType = vehicleTypes.FirstOrDefault(v => !string.IsNullOrEmpty(v.VehicleTypeCode));
            if (vehicleType != null) return vehicleType.VehicleTypeCode;

            return string.Empty;
        }
    }
}
