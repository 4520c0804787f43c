/*
 * Converts the dated days of a service calendar into bank-holiday and special-day rules on the
 * operating profiles of vehicle journeys. ConvertServiceCalendarsOperatingDays classifies each
 * calendar day through GetDateType and fills four collectors. Two are dictionaries of days of
 * operation keyed by journey reference, and two are OperatingDays objects holding days of
 * non-operation shared by all journeys. Once every day is read, ApplyOperationalToVehicleJourneys
 * merges the collectors into the first operating profile of each journey. Collected objects are
 * put into profile lists as they are, not copied, so one shared non-operation object can end up in
 * many profiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Core.Extensions;
using Privora.IO.Core.Helper.TXCToCIF;

namespace Privora.IO.Core.Helper.TXC
{
    /// <summary>
    /// Holds no state; each call builds its own collectors, so nothing carries over between
    /// calendars.
    /// </summary>
    public static class ServiceCalendarConverter
    {
        /// <summary>
        /// Pattern for the start and end strings of the single-day DateRange entries: a four-digit
        /// year, a two-digit month and a two-digit day joined by hyphens.
        /// </summary>
        private const string TxcDateFormat = "yyyy-MM-dd";

        /// <summary>
        /// Updates the journeys in place and returns nothing; sc must have a CalendarPeriod and an
        /// OperatingDays list. A journey is only changed if it has at least one operating profile.
        /// </summary>
        public static void ConvertServiceCalendarsOperatingDays(ServiceCalendar sc, List<VehicleJourney> allVehicleJourneys)
        {
            var specialDayOperationDaysOfOperationForVehicleJourneys = new Dictionary<string, OperatingDays>();
            var specialDayOperationDaysOfNonOperationForAllVehicleJourneys = new OperatingDays();
            var bankHolidayOperationsDaysOfOperationForVehicleJourneys = new Dictionary<string, OperatingDays>();
            var bankHolidayOperationsDaysOfNonOperationForVehicleJourneys = new OperatingDays();
            // Christmas and Boxing Day are matched in the start year and New Year's Day in the end
            // year. For a period running from year Y into Y+1, the late-December holidays of Y and
            // the first of January of Y+1 are found, while the same holidays in any other year
            // count as special days.
            var startYear = sc.CalendarPeriod.StartDate.Year;
            var endYear = sc.CalendarPeriod.EndDate.Year;

            foreach (var opDay in sc.OperatingDays)
            {
                var operatingProfileDateType = GetDateType(startYear, endYear, opDay);

                var serviceDayAssignment = opDay.ServiceDayAssignment;
                // A day whose assignment names no journeys and has no UnspecifiedService is
                // recorded in the shared non-operation collectors, which are later applied to
                // every journey that has an operating profile.
                if (serviceDayAssignment.UnspecifiedService == null && !serviceDayAssignment.VehicleJourneyRefs.IsNotNullOrEmpty())
                {
                    AddBankHolidayOperationDaysOfNonOperation(specialDayOperationDaysOfNonOperationForAllVehicleJourneys, bankHolidayOperationsDaysOfNonOperationForVehicleJourneys, opDay, operatingProfileDateType);
                }

                var vehicleJourneyRefsInServiceCalendars = serviceDayAssignment.VehicleJourneyRefs;

                // A day that names journeys becomes a day of operation for just those journeys.
                // The date-type flags are exclusive, so only one of the two calls below records
                // anything for a given day.
                if (vehicleJourneyRefsInServiceCalendars.IsNotNullOrEmpty())
                {
                    AddSpecialDayOperationDaysOfOperation(specialDayOperationDaysOfOperationForVehicleJourneys, opDay, operatingProfileDateType.IsSpecialOperationDay, vehicleJourneyRefsInServiceCalendars);
                    AddBankHolidayOperationDaysOfOperation(bankHolidayOperationsDaysOfOperationForVehicleJourneys, operatingProfileDateType, vehicleJourneyRefsInServiceCalendars);
                }
            }

            // Applying only after the loop means each journey gets the full set gathered from all
            // calendar days at once.
            ApplyOperationalToVehicleJourneys(allVehicleJourneys, specialDayOperationDaysOfOperationForVehicleJourneys, specialDayOperationDaysOfNonOperationForAllVehicleJourneys, bankHolidayOperationsDaysOfOperationForVehicleJourneys, bankHolidayOperationsDaysOfNonOperationForVehicleJourneys);
        }

        /// <summary>
        /// Sets exactly one flag, tested in the order Christmas, Boxing Day, New Year's Day, with
        /// special day as the fallback. The checks compare whole DateTime values, so a Date
        /// carrying a time of day matches no holiday and becomes a special day.
        /// </summary>
        private static OperatingProfileDateType GetDateType(int startYear, int endYear, ServiceCalendarOperatingDay opDay)
        {
            var operatingProfileDateType = new OperatingProfileDateType();

            if (opDay.Date == ChristmasDate(startYear))
            {
                operatingProfileDateType.IsChristmasDay = true;
            }
            else if (opDay.Date == BoxingDate(startYear))
            {
                operatingProfileDateType.IsBoxingDay = true;
            }
            else if (opDay.Date == NewYearDate(endYear))
            {
                operatingProfileDateType.IsNewYearDay = true;
            }
            else
            {
                operatingProfileDateType.IsSpecialOperationDay = true;
            }

            return operatingProfileDateType;
        }

        /// <summary>
        /// For each journey, bank-holiday rules are applied before special-day rules.
        /// </summary>
        private static void ApplyOperationalToVehicleJourneys(List<VehicleJourney> allVehicleJourneys, Dictionary<string, OperatingDays> specialDayOperationDaysOfOperationForVehicleJourneys, OperatingDays specialDayOperationDaysOfNonOperationForAllVehicleJourneys, Dictionary<string, OperatingDays> bankHolidayOperationsDaysOfOperationForVehicleJourneys, OperatingDays bankHolidayOperationsDaysOfNonOperationForVehicleJourneys)
        {
            // Only the first operating profile of each journey is updated. A journey whose
            // OperatingProfiles list is empty is skipped.
            foreach (var vj in allVehicleJourneys.Where(vj => vj.OperatingProfiles.FirstOrDefault() != null))
            {
                var vehicleReference = vj.VehicleJourneyCode;
                var operatingProfile = vj.OperatingProfiles.First();
                ApplyBankHolidayOperations(bankHolidayOperationsDaysOfOperationForVehicleJourneys,
                    bankHolidayOperationsDaysOfNonOperationForVehicleJourneys, vehicleReference, operatingProfile);
                ApplySpecialDayOperations(specialDayOperationDaysOfOperationForVehicleJourneys,
                    specialDayOperationDaysOfNonOperationForAllVehicleJourneys, vehicleReference, operatingProfile);
            }
        }

        /// <summary>
        /// Ensures the profile has a first bank-holiday entry, merges this journey's holiday days
        /// of operation into it when the dictionary has the journey, and then always merges the
        /// shared holiday days of non-operation. As a result, every processed profile leaves with a
        /// DaysOfNonOperations list, even if no calendar day was a holiday.
        /// </summary>
        private static void ApplyBankHolidayOperations(Dictionary<string, OperatingDays> bankHolidayOperationsDaysOfOperationForVehicleJourneys,
            OperatingDays bankHolidayOperationsDaysOfNonOperationForVehicleJourneys, string vehicleReference, OperatingProfile operatingProfile)
        {
            var bankHolidayOperations = operatingProfile.BankHolidayOperations;

            // A missing list is replaced by a new one holding one empty entry, which is stored on
            // the profile.
            if (!bankHolidayOperations.IsNotNullOrEmpty())
            {
                bankHolidayOperations = new List<SpecialDayOperation> { new SpecialDayOperation() };
                operatingProfile.BankHolidayOperations = bankHolidayOperations;
            }

            if (bankHolidayOperationsDaysOfOperationForVehicleJourneys.ContainsKey(vehicleReference))
            {
                // Only the first SpecialDayOperation and its first OperatingDays are changed;
                // later entries are left as they are.
                var daysOfOperations = bankHolidayOperations.First().DaysOfOperations;
                if (!daysOfOperations.IsNotNullOrEmpty())
                {
                    // An empty or missing list is replaced by one holding the dictionary's own
                    // object rather than a copy.
                    daysOfOperations = new List<OperatingDays>
                    {
                        bankHolidayOperationsDaysOfOperationForVehicleJourneys[vehicleReference]
                    };
                }
                else
                {
                    daysOfOperations.First().Merge(bankHolidayOperationsDaysOfOperationForVehicleJourneys[vehicleReference]);
                }

                bankHolidayOperations.First().DaysOfOperations = daysOfOperations;
            }

            // Runs whether or not the journey had holiday days of operation, which is how holidays
            // that name no journeys reach all journeys.
            var daysOfNonOperations = bankHolidayOperations.First().DaysOfNonOperations;
            if (!daysOfNonOperations.IsNotNullOrEmpty())
            {
                // The shared object itself goes into the list, so journeys that had no
                // non-operation days all point to one instance.
                daysOfNonOperations = new List<OperatingDays>
                {
                    bankHolidayOperationsDaysOfNonOperationForVehicleJourneys
                };
            }
            else
            {
                daysOfNonOperations.First().Merge(bankHolidayOperationsDaysOfNonOperationForVehicleJourneys);
            }

            bankHolidayOperations.First().DaysOfNonOperations = daysOfNonOperations;
        }

        /// <summary>
        /// Handles three cases. If the journey has collected special days and the profile has no
        /// special operations, a new entry is built and the method returns early. If the profile
        /// already has entries, the journey's days and the shared non-operation days are merged
        /// into the first one. If the journey has no collected days, only the shared non-operation
        /// days are added, and only when they hold date ranges.
        /// </summary>
        private static void ApplySpecialDayOperations(Dictionary<string, OperatingDays> specialDayOperationDaysOfOperationForVehicleJourneys,
            OperatingDays specialDayOperationDaysOfNonOperationForAllVehicleJourneys, string vehicleReference, OperatingProfile operatingProfile)
        {
            var specialOperations = operatingProfile.SpecialDaysOperations;
            if (specialDayOperationDaysOfOperationForVehicleJourneys.ContainsKey(vehicleReference))
            {
                if (!specialOperations.IsNotNullOrEmpty())
                {
                    specialOperations = new List<SpecialDayOperation>
                    {
                        new SpecialDayOperation
                        {
                            DaysOfOperations = new List<OperatingDays>
                            {
                                specialDayOperationDaysOfOperationForVehicleJourneys[vehicleReference]
                            }
                        }
                    };
                    // On this new-entry path the shared non-operation days are attached only when
                    // they hold date ranges; on the merge path below they are attached even when
                    // empty.
                    if (specialDayOperationDaysOfNonOperationForAllVehicleJourneys.DateRanges != null && specialDayOperationDaysOfNonOperationForAllVehicleJourneys.DateRanges.IsNotNullOrEmpty())
                    {
                        specialOperations.First().DaysOfNonOperations = new List<OperatingDays>{specialDayOperationDaysOfNonOperationForAllVehicleJourneys};
                    }
                    operatingProfile.SpecialDaysOperations = specialOperations;
                    // The entry just built already holds both lists, so the merge steps below are
                    // skipped.
                    return;
                }

                var daysOfOperations = specialOperations.First().DaysOfOperations;

                if (!daysOfOperations.IsNotNullOrEmpty())
                {
                    daysOfOperations = new List<OperatingDays>
                    {
                        specialDayOperationDaysOfOperationForVehicleJourneys[vehicleReference]
                    };
                }
                else
                {
                    daysOfOperations.First().Merge(specialDayOperationDaysOfOperationForVehicleJourneys[vehicleReference]);
                }

                specialOperations.First().DaysOfOperations = daysOfOperations;
                var daysOfNonOperations = specialOperations.First().DaysOfNonOperations;

                if (!daysOfNonOperations.IsNotNullOrEmpty())
                {
                    daysOfNonOperations = new List<OperatingDays>
                    {
                        specialDayOperationDaysOfNonOperationForAllVehicleJourneys
                    };
                }
                else
                {
                    daysOfNonOperations.First().Merge(specialDayOperationDaysOfNonOperationForAllVehicleJourneys);
                }

                specialOperations.First().DaysOfNonOperations = daysOfNonOperations;
            }
            else if (specialDayOperationDaysOfNonOperationForAllVehicleJourneys.DateRanges.IsNotNullOrEmpty())
            {
                // A journey with no dated days of operation still takes the shared days of
                // non-operation.
                if (!specialOperations.IsNotNullOrEmpty())
                {
                    operatingProfile.SpecialDaysOperations = new List<SpecialDayOperation> { new SpecialDayOperation() };
                }

                // The check above leaves the profile with at least one entry, so First has an
                // element to return.
                var specialOperation = operatingProfile.SpecialDaysOperations.First();
                if (specialOperation.DaysOfNonOperations.IsNotNullOrEmpty())
                {
                    specialOperation.DaysOfNonOperations.First().Merge(specialDayOperationDaysOfNonOperationForAllVehicleJourneys);
                }
                else
                {
                    specialOperation.DaysOfNonOperations = new List<OperatingDays> { specialDayOperationDaysOfNonOperationForAllVehicleJourneys };
                }
            }
        }

        /// <summary>
        /// Only Christmas, Boxing Day and New Year's Day do anything here. Each listed journey gets
        /// an OperatingDays entry the first time it is seen, and the matching holiday field is then
        /// assigned on it. A journey named on several holidays collects all of them in one entry.
        /// </summary>
        private static void AddBankHolidayOperationDaysOfOperation(Dictionary<string, OperatingDays> bankHolidayOperationsDaysOfOperationForVehicleJourneys, OperatingProfileDateType operatingProfileDateType,
            List<string> vehicleJourneyRefsInServiceCalendars)
        {
            if (operatingProfileDateType.IsChristmasDay || operatingProfileDateType.IsBoxingDay || operatingProfileDateType.IsNewYearDay)
            {
                foreach (var vehicleJourneyRef in vehicleJourneyRefsInServiceCalendars)
                {
                    if (!bankHolidayOperationsDaysOfOperationForVehicleJourneys.ContainsKey(vehicleJourneyRef))
                    {
                        bankHolidayOperationsDaysOfOperationForVehicleJourneys.Add(vehicleJourneyRef,
                            new OperatingDays());
                    }

                    if (operatingProfileDateType.IsChristmasDay)
                    {
                        bankHolidayOperationsDaysOfOperationForVehicleJourneys[vehicleJourneyRef]
                            .ChristmasDayHoliday = "";
                    }

                    if (operatingProfileDateType.IsBoxingDay)
                    {
                        bankHolidayOperationsDaysOfOperationForVehicleJourneys[vehicleJourneyRef]
                            .BoxingDayHoliday = "";
                    }

                    if (operatingProfileDateType.IsNewYearDay)
                    {
                        bankHolidayOperationsDaysOfOperationForVehicleJourneys[vehicleJourneyRef]
                            .NewYearsDayHoliday = "";
                    }
                }
            }
        }

        /// <summary>
        /// Only special days do anything here. Each listed journey gets a single-day range whose
        /// start and end are the same formatted date. For example, a special day naming journeys A
        /// and B gives each one range, and a second special day naming only A leaves A with two
        /// ranges and B with one.
        /// </summary>
        private static void AddSpecialDayOperationDaysOfOperation(Dictionary<string, OperatingDays> specialDayOperationDaysOfOperationForVehicleJourneys, ServiceCalendarOperatingDay opDay,
            bool isSpecialOperationDay,
            List<string> vehicleJourneyRefsInServiceCalendars)
        {
            if (isSpecialOperationDay)
            {
                foreach (var vehicleJourneyRef in vehicleJourneyRefsInServiceCalendars)
                {
                    // Built inside the loop so each journey holds its own DateRange object.
                    var dateRange = new DateRange
                    {
                        StartDate = opDay.Date.ToString(TxcDateFormat),
                        EndDate = opDay.Date.ToString(TxcDateFormat)
                    };
                    if (!specialDayOperationDaysOfOperationForVehicleJourneys.ContainsKey(vehicleJourneyRef))
                    {
                        specialDayOperationDaysOfOperationForVehicleJourneys.Add(vehicleJourneyRef,
                            new OperatingDays{DateRanges = new List<DateRange>{dateRange}});
                    }
                    else
                    {
                        // Entries are only created above with a list already in place, so there is
                        // a list to append to here.
                        specialDayOperationDaysOfOperationForVehicleJourneys[vehicleJourneyRef].DateRanges
                            .Add(dateRange);
                    }
                }
            }
        }

        /// <summary>
        /// Holiday dates assign the matching field on the shared bank-holiday collector; any other
        /// date goes to the shared special-day collector as a single-day range.
        /// </summary>
        private static void AddBankHolidayOperationDaysOfNonOperation(OperatingDays specialDayOperationDaysOfNonOperationForAllVehicleJourneys, OperatingDays bankHolidayOperationsDaysOfNonOperationForVehicleJourneys,
            ServiceCalendarOperatingDay opDay, OperatingProfileDateType operatingProfileDateType)
        {
            if (operatingProfileDateType.IsChristmasDay)
            {
                bankHolidayOperationsDaysOfNonOperationForVehicleJourneys.ChristmasDayHoliday = "";
            }
            else if (operatingProfileDateType.IsBoxingDay)
            {
                bankHolidayOperationsDaysOfNonOperationForVehicleJourneys.BoxingDayHoliday = "";
            }
            else if (operatingProfileDateType.IsNewYearDay)
            {
                bankHolidayOperationsDaysOfNonOperationForVehicleJourneys.NewYearsDayHoliday = "";
            }
            else if (operatingProfileDateType.IsSpecialOperationDay)
            {
                AddSpecialDayOperationDaysOfNonOperation(specialDayOperationDaysOfNonOperationForAllVehicleJourneys, opDay);
            }
        }

        /// <summary>
        /// Appends one single-day range per call, so a date listed twice in the calendar gives two
        /// identical ranges.
        /// </summary>
        private static void AddSpecialDayOperationDaysOfNonOperation(OperatingDays specialDayOperationDaysOfNonOperationForAllVehicleJourneys, ServiceCalendarOperatingDay opDay)
        {
            var dateRange = new DateRange
            {
                StartDate = opDay.Date.ToString(TxcDateFormat),
                EndDate = opDay.Date.ToString(TxcDateFormat)
            };
            specialDayOperationDaysOfNonOperationForAllVehicleJourneys.DateRanges.Add(dateRange);
        }

        #region Calendar Dates

        /// <summary>
        /// Each helper returns its date at midnight, which is what the equality checks in
        /// GetDateType compare against.
        /// </summary>
        private static DateTime NewYearDate(int endYear)
        {
            return new DateTime(endYear, 1, 1);
        }

        private static DateTime BoxingDate(int startYear)
        {
            return new DateTime(startYear, 12, 26);
        }

        private static DateTime ChristmasDate(int startYear)
        {
            return new DateTime(startYear, 12, 25);
        }
        #endregion
    }
}
