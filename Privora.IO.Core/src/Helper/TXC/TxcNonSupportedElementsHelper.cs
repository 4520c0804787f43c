/*
 * Removes elements the output does not support from a TransXChange model and rewrites some values
 * into supported forms, changing the passed objects in place. Each public method handles one part
 * of the model: services, vehicle journeys, journey pattern sections, route sections, stop points,
 * operators or service calendars. Wherever a timing status appears, "principaltimingpoint" in any
 * letter case becomes "PTP". For holidays, HandleOperatingProfileHolidays derives dates from each
 * service's first operating period, RemoveOperatingDays prepares each OperatingDays entry, and the
 * two per-holiday methods replace Scottish holiday flags with dated OtherPublicHoliday entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Contract.Extensions;

namespace Privora.IO.Core.Helper.TXC
{
    public static class TxcNonSupportedElementsHelper
    {
        /// <summary>
        /// Clears vehicle type, assistance service and facility set on each service, the Vias of
        /// its standard services and both descriptions of its lines; a null list at any level is
        /// skipped by the null-conditional calls.
        /// </summary>
        public static void RemoveFromServices(List<Service> services)
        {
            services?.ForEach(s => s.VehicleType = null);
            services?.ForEach(s => s.AssistanceService = null);
            services?.ForEach(s => s.ServiceFacilitySet = null);
            services?.ForEach(s =>
            {
                s.StandardServices?.ForEach(ss => ss.Vias = null);
            });
            services?.ForEach(s =>
            {
                s.Lines?.ForEach(l => l.OutboundDescription = null);
            });
            services?.ForEach(s =>
            {
                s.Lines?.ForEach(l => l.InboundDescription = null);
            });
        }

        /// <summary>
        /// A null list is treated as empty. Each journey loses its day shift and its operational
        /// assistance and facility data, then every From and To across its timing links has Vias
        /// cleared and timing status normalised.
        /// </summary>
        public static void RemoveFromVehicleJourneys(List<VehicleJourney> vehicleJourneys)
        {
            foreach (VehicleJourney vj in vehicleJourneys ?? new List<VehicleJourney>())
            {
                vj.DepartureDayShift = null;
                vj.Operationals?.ForEach(o => o.AssistanceService = null);
                vj.Operationals?.ForEach(o => o.ServiceFacilitySet = null);

                // The From entries of all timing links are flattened into one sequence, and the
                // fallback empty list keeps the loop off null when there are no timing links.
                foreach (From from in vj.VehicleJourneyTimingLinks?.SelectMany(vjtl => vjtl.Froms.OrEmptyIfNull()) ?? new List<From>())
                {
                    from.Vias = null;

                    if (from?.TimingStatus?.ToLower() == "principaltimingpoint")
                    {
                        from.TimingStatus = "PTP";
                    }
                }
                foreach (To to in vj.VehicleJourneyTimingLinks?.SelectMany(vjtl => vjtl.Tos.OrEmptyIfNull()) ?? new List<To>())
                {
                    to.Vias = null;

                    if (to?.TimingStatus?.ToLower() == "principaltimingpoint")
                    {
                        to.TimingStatus = "PTP";
                    }
                }
            }
        }

        /// <summary>
        /// Works on every timing link of every section, clearing dynamic destination display, Vias
        /// and stop accessibility on both ends; a null Froms or Tos is skipped.
        /// </summary>
        public static void RemoveFromJourneyPatternSections(List<JourneyPatternSection> journeypatternSections)
        {
            foreach (var journeyPatternTimingLink in journeypatternSections
                .SelectMany(jps => jps.JourneyPatternTimingLinks, (jps, timingLink) => timingLink))
            {
                foreach (From from in journeyPatternTimingLink.Froms ?? new List<From>())
                {
                    from.DynamicDestinationDisplay = null;
                    from.Vias = null;
                    from.StopAccessibility = null;

                    // ToLower makes the match case-insensitive, so "PrincipalTimingPoint" also
                    // becomes "PTP"; a null status is left unchanged.
                    if (from?.TimingStatus?.ToLower() == "principaltimingpoint")
                    {
                        from.TimingStatus = "PTP";
                    }
                }
                foreach (To to in journeyPatternTimingLink.Tos ?? new List<To>())
                {
                    to.DynamicDestinationDisplay = null;
                    to.Vias = null;
                    to.StopAccessibility = null;

                    if (to?.TimingStatus?.ToLower() == "principaltimingpoint")
                    {
                        to.TimingStatus = "PTP";
                    }
                }
            }
        }

        /// <summary>
        /// Each calendar is passed with every vehicle journey to ServiceCalendarConverter before
        /// the list is emptied in place, so conversion must come first or the calendar data is
        /// gone. The method returns null in every case.
        /// </summary>
        public static List<ServiceCalendar> RemoveServiceCalendars(List<ServiceCalendar> serviceCalendars, List<VehicleJourney> allVehicleJourneys)
        {
            if (serviceCalendars != null)
            {
                foreach (var serviceCalendar in serviceCalendars)
                {
                    ServiceCalendarConverter.ConvertServiceCalendarsOperatingDays(serviceCalendar, allVehicleJourneys);
                }

                serviceCalendars.Clear();
            }

            return null;
        }

        /// <summary>
        /// Clears accessibility bookings on both the Operators and LicensedOperators lists; a null
        /// container or list is skipped.
        /// </summary>
        public static void RemoveAccessibilityBookings(Operator operators)
        {
            operators?.Operators?.ForEach(op => op.AccessibilityBookings = null);
            operators?.LicensedOperators?.ForEach(op => op.AccessibilityBookings = null);
        }

        /// <summary>
        /// Clears Vias and stop accessibility on both ends of every route link and normalises
        /// timing status, leaving dynamic destination display untouched.
        /// </summary>
        public static void RemoveFromRouteSections(List<RouteSection> routeSections)
        {
            foreach (RouteSection routeSection in routeSections ?? new List<RouteSection>())
            {
                foreach (From from in routeSection.RouteLinks.SelectMany(rl => rl.Froms))
                {
                    from.Vias = null;
                    from.StopAccessibility = null;

                    if (from?.TimingStatus?.ToLower() == "principaltimingpoint")
                    {
                        from.TimingStatus = "PTP";
                    }
                }
                foreach (To to in routeSection.RouteLinks.SelectMany(rl => rl.Tos))
                {
                    to.Vias = null;
                    to.StopAccessibility = null;

                    if (to?.TimingStatus?.ToLower() == "principaltimingpoint")
                    {
                        to.TimingStatus = "PTP";
                    }
                }
            }
        }

        /// <summary>
        /// Checks the three places a timing status can sit: on-street bus, and the bay and variable
        /// bay of an off-street bus and coach stop; any missing level falls through unchanged.
        /// </summary>
        public static void RemoveFromStopPoints(List<StopPointsStopPoint> stopPoints)
        {
            foreach (StopPointsStopPoint stopPoint in stopPoints ?? new List<StopPointsStopPoint>())
            {
                if (stopPoint?.StopClassification?.OnStreet?.Bus?.TimingStatus?.ToLower() == "principaltimingpoint")
                {
                    stopPoint.StopClassification.OnStreet.Bus.TimingStatus = "PTP";
                }
                if (stopPoint?.StopClassification?.OffStreet?.BusAndCoach?.Bay?.TimingStatus?.ToLower() == "principaltimingpoint")
                {
                    stopPoint.StopClassification.OffStreet.BusAndCoach.Bay.TimingStatus = "PTP";
                }
                if (stopPoint?.StopClassification?.OffStreet?.BusAndCoach?.VariableBay?.TimingStatus?.ToLower() == "principaltimingpoint")
                {
                    stopPoint.StopClassification.OffStreet.BusAndCoach.VariableBay.TimingStatus = "PTP";
                }
            }
        }

        /// <summary>
        /// Both lists must be non-null. Each journey uses the dates of the first service whose
        /// ServiceCode equals its ServiceRef; a journey without a matching service is left
        /// unchanged.
        /// </summary>
        public static void HandleOperatingProfileHolidays(List<VehicleJourney> vehicleJourneys, List<Service> services)
        {
            foreach (Service service in services.Where(s => s.OperatingProfiles != null))
            {
                RemoveUnsupportedSpecialHolidays(service, service.OperatingProfiles);
            }

            foreach (VehicleJourney vehicleJourney in vehicleJourneys.Where(s => s.OperatingProfiles != null))
            {
                Service service = services.FirstOrDefault(s => s.ServiceCode == vehicleJourney.ServiceRef);

                if (service != null)
                {
                    RemoveUnsupportedSpecialHolidays(service, vehicleJourney.OperatingProfiles);
                }
            }
        }

        /// <summary>
        /// The service needs an operating period whose StartDate DateTime.Parse accepts. Example: a
        /// start of 2021-03-15 is past 2 January, so newYearsDay becomes 2022-01-01, and is not
        /// after 30 November, so stAndrewsDay stays 2021-11-30.
        /// </summary>
        public static void RemoveUnsupportedSpecialHolidays(Service service, List<OperatingProfile> operatingProfiles)
        {
            var minDate = System.DateTime.Parse(service.OperatingPeriods.FirstOrDefault()?.StartDate);

            // if the currently selected year is the start of the input file, we want to get the published dates for the current year
            // otherwise, if it's for the end year of a feed, then we want to get the published dates for the following year.
            var newYearsDay = new DateTime(minDate.Year, 1, 1);
            var stAndrewsDay = new DateTime(minDate.Year, 11, 30);

            // DayOfYear 1 and 2 keep the current year, so a start on 2 January still uses that
            // year's 1 January.
            if (minDate.DayOfYear > 2) // January 2nd
            {
                newYearsDay = new DateTime(minDate.Year + 1, 1, 1);
            }

            // Comparing Date ignores the time, so a start on 30 November keeps this year; only
            // from 1 December does it move on.
            if (minDate.Date > stAndrewsDay) // November 30th
            {
                stAndrewsDay = new DateTime(minDate.Year + 1, 11, 30);
            }

            // Null profiles and operations are filtered out; operating and non-operating day lists
            // are rewritten with the same dates.
            foreach (SpecialDayOperation specialDayOperation in operatingProfiles.Where(operatingProfile => operatingProfile?.BankHolidayOperations != null).SelectMany(s => s.BankHolidayOperations).Where(specialDayOperation => specialDayOperation != null))
            {
                RemoveOperatingDays(specialDayOperation.DaysOfOperations, newYearsDay, stAndrewsDay);
                RemoveOperatingDays(specialDayOperation.DaysOfNonOperations, newYearsDay, stAndrewsDay);
            }
        }

        /// <summary>
        /// The flag is always cleared, and a replacement is added only when New Year's Day is a
        /// Friday or Saturday; OtherPublicHolidays must already exist. For a Friday, 2021-01-01
        /// gives 2021-01-04.
        /// </summary>
        public static void RemoveJan2ndScotlandHoliday(OperatingDays operatingDays, DateTime newYearsDay)
        {
            if (operatingDays.Jan2ndScotlandHoliday != null)
            {
                // remove the original one
                operatingDays.Jan2ndScotlandHoliday = null;

                // if New Year's Day falls on a Friday or Saturday, move this to the next free weekday so it's supported
                if (newYearsDay.DayOfWeek == DayOfWeek.Friday || newYearsDay.DayOfWeek == DayOfWeek.Saturday)
                {
                    // Friday plus 3 days lands on Monday; Saturday plus 3 days lands on Tuesday,
                    // after the New Year's substitute on Monday. For example, Saturday 2022-01-01
                    // gives 2022-01-04.
                    var newHolidayDate = newYearsDay.DayOfWeek == DayOfWeek.Saturday
                        ? newYearsDay.AddDays(3)
                        : newYearsDay.AddDays(3);

                    operatingDays.OtherPublicHolidays.Add(new OtherPublicHoliday
                    {
                        Description = "Jan2ndScotlandHoliday",
                        Date = newHolidayDate.ToString("yyyy-MM-dd"),
                    });
                }
            }
        }

        /// <summary>
        /// StAndrewsDay is replaced by an entry on the computed day itself, while
        /// StAndrewsDayHoliday only gets an entry when 30 November is a weekend day.
        /// </summary>
        public static void RemoveStAndrewsDay(OperatingDays operatingDays, DateTime stAndrewsDay)
        {
            if (operatingDays.StAndrewsDay != null)
            {
                operatingDays.OtherPublicHolidays.Add(new OtherPublicHoliday
                {
                    Description = "StAndrewsDay",
                    Date = stAndrewsDay.ToString("yyyy-MM-dd"),
                });
                operatingDays.StAndrewsDay = null;
            }

            if (operatingDays.StAndrewsDayHoliday != null)
            {
                // remove the original one
                operatingDays.StAndrewsDayHoliday = null;

                // if the original holiday falls on a Saturday or Sunday, move this to the following Monday so it's supported
                if (stAndrewsDay.DayOfWeek == DayOfWeek.Saturday || stAndrewsDay.DayOfWeek == DayOfWeek.Sunday)
                {
                    // Both cases land on Monday: Saturday 2024-11-30 gives 2024-12-02 and Sunday
                    // 2025-11-30 gives 2025-12-01.
                    var newHolidayDate = stAndrewsDay.DayOfWeek == DayOfWeek.Saturday
                        ? stAndrewsDay.AddDays(2)
                        : stAndrewsDay.AddDays(1);

                    operatingDays.OtherPublicHolidays.Add(new OtherPublicHoliday
                    {
                        Description = "StAndrewsDayHoliday",
                        Date = newHolidayDate.ToString("yyyy-MM-dd"),
                    });
                }
            }
        }

        private static void RemoveOperatingDays(List<OperatingDays> operatingDays, DateTime newYearsDay, DateTime stAndrewsDay)
        {
            if (operatingDays != null)
            {
                foreach (var operatingDate in operatingDays)
                {
                    // Both calls below Add to OtherPublicHolidays, so it is created here first
                    // when absent.
                    operatingDate.OtherPublicHolidays = operatingDate.OtherPublicHolidays ?? new List<OtherPublicHoliday>();
                    RemoveJan2ndScotlandHoliday(operatingDate, newYearsDay);
                    RemoveStAndrewsDay(operatingDate, stAndrewsDay);
                }
            }
        }
    }
}
