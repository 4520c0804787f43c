/*
 * Works out which weekdays a timetabled service runs, as a DaysOfWeek bit mask, from its
 * operating-profile data. FindOperatingDays builds a mask from the regular-day flags.
 * FindBankHolidayOperations takes a mask and clears or sets weekday bits for serviced-organisation
 * working days and holidays, bank-holiday rules and special-day date ranges. Bank-holiday dates
 * come from GetOperationDays, which rebuilds the static BankHolidays and BankHolidaysCollection
 * tables from the given start date on every call, so those tables reflect the most recent call.
 * Smaller helpers map vehicle type names, compare a route's first and last entries, and test two
 * periods for overlap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Contract.Extensions;
using Privora.IO.Library;
using VehicleType = Privora.IO.Contract.CIF.Lite.VehicleType;


namespace Privora.IO.Core.Helper.TXCToPT
{
    public static class TXCtoPTHelper
    {
        /// <summary>
        /// Length of the window, counted from startDate, that FindBankHolidayOperations scans for
        /// serviced-organisation and special-day ranges.
        /// </summary>
        private const int NumberOfDaysInWeek = 7;
        
        /// <summary>
        /// Holiday name to its next occurrence on or after the start date last passed to
        /// GetOperationDays; shared static state rebuilt on each call.
        /// </summary>
        public static Dictionary<string, DateTime> BankHolidays { get; private set; }
        /// <summary>
        /// Named groups of BankHolidays dates, read by GetOperationDays for the group flags.
        /// </summary>
        public static Dictionary<string, List<DateTime>> BankHolidaysCollection { get; private set; }
        
        /// <summary>
        /// Resolves each holiday to its next occurrence from startDate by day of year: with a March
        /// start, New Year's Day falls earlier in the year and is replaced by next year's, while
        /// Christmas Day keeps this year's date.
        /// </summary>
        private static void InitializeBankHolidays(DateTime startDate)
        {
            BankHolidays = HolidaysOfYear(startDate.Year);
            var nextYearHolidays = HolidaysOfYear(startDate.Year + 1);
            
            var copyHolidays = new Dictionary<string, DateTime>();
            foreach (var holiday in BankHolidays)
                if (holiday.Value.DayOfYear < startDate.DayOfYear)
                    copyHolidays.Add(holiday.Key, nextYearHolidays[holiday.Key]);
                else
                    copyHolidays.Add(holiday.Key, holiday.Value);

            BankHolidays = new Dictionary<string, DateTime>(copyHolidays);

            // "AllBankHolidays" and "EarlyRunOff" hold the same dates, all but Christmas Eve and
            // New Year's Eve; "AllHolidaysExceptChristmas" drops Christmas Day and Boxing Day but
            // keeps both eves.
            BankHolidaysCollection = new Dictionary<string, List<DateTime>>()
            {
                {
                    "AllBankHolidays",
                    BankHolidays.Where(b => b.Key != "ChristmasEve" && b.Key != "NewYearsEve").Select(b => b.Value)
                        .ToList()
                },
                { "EarlyRunOff", BankHolidays.Where(b => b.Key != "ChristmasEve" && b.Key != "NewYearsEve").Select(b => b.Value).ToList() },
                { "AllHolidaysExceptChristmas", BankHolidays.Where(b => b.Key != "ChristmasDay" && b.Key != "BoxingDay").Select(b => b.Value).ToList() },
                {
                    "Holidays",
                    BankHolidays.Where(b =>
                            b.Key == "NewYearsDay" || b.Key == "Jan2ndScotland" || b.Key == "GoodFriday" ||
                            b.Key == "StAndrewsDay")
                        .Select(b => b.Value).ToList()
                },

                {
                    "HolidayMondays",
                    BankHolidays.Where(b =>
                            b.Key == "EasterMonday" || b.Key == "MayDay" || b.Key == "SpringBank" ||
                            b.Key == "AugustBankHolidayScotland" || b.Key == "LateSummerBankHolidayNotScotland")
                        .Select(b => b.Value).ToList()
                },
                {
                    "Christmas",
                    BankHolidays.Where(b => b.Key == "ChristmasDay" || b.Key == "BoxingDay").Select(b => b.Value).ToList()
                },
            };
        }


        /// <summary>
        /// Key names here must match those read in InitializeBankHolidays and GetOperationDays.
        /// Good Friday is Easter Sunday minus two days and Easter Monday plus one; one year gets a
        /// fixed SpringBank date instead of the last Monday in May.
        /// </summary>
        private static Dictionary<string, DateTime> HolidaysOfYear(int year)
        {
            return new Dictionary<string, DateTime>
            {
                { "NewYearsDay", new DateTime(year, 1, 1) },
                { "Jan2ndScotland", new DateTime(year, 1, 2) },
                { "GoodFriday", DateTimeHelper.EasterSunday(year).AddDays(-2) },
                { "StAndrewsDay", new DateTime(year, 11, 30) },
                { "EasterMonday", DateTimeHelper.EasterSunday(year).AddDays(1) },
                { "MayDay", DateTimeHelper.GetFirstMondayInMonth(year, 5) },
                
                {
                    "SpringBank",
                    year == 2022
                        ? new DateTime(2022, 6, 2)
                        : DateTimeHelper.GetLastMondayInMonth(year, 5)
                },
                
                { "LateSummerBankHolidayNotScotland", DateTimeHelper.GetLastMondayInMonth(year, 8) },
                { "AugustBankHolidayScotland", DateTimeHelper.GetFirstMondayInMonth(year, 8) },
                { "ChristmasDay", new DateTime(year, 12, 25) },
                { "BoxingDay", new DateTime(year, 12, 26) },
                { "ChristmasEve", new DateTime(year, 12, 24) },
                { "NewYearsEve", new DateTime(year, 12, 31) }
            };
        }

        /// <summary>
        /// Compares the first and last entries character by character across the first entry's
        /// length: a mismatch means not circular, while reaching a space or the end means circular.
        /// "AB 1" against "AB 2" stops at the space and returns true; a one-entry list compares
        /// with itself and returns true.
        /// </summary>
        public static bool CheckForCircularDirection(List<string> stopsAndTimingLinks)
        {
            for (var i = 0; i < stopsAndTimingLinks[0].Length; i++)
            {
                if ((stopsAndTimingLinks[0][i] == ' '))
                    return true;
                if (stopsAndTimingLinks[0][i] != stopsAndTimingLinks[stopsAndTimingLinks.Count - 1][i])
                    return false;
            }

            return true; // It's circular
        }

        /// <summary>
        /// Adjusts operatingDays for each profile in turn, so later profiles see earlier changes.
        /// Where two rules hit the same weekday, the one applied later wins.
        /// </summary>
        public static DaysOfWeek FindBankHolidayOperations(
            List<ServicedOrganisation> servicedOrganizations,
            List<OperatingProfile> operatingProfiles,
            DaysOfWeek operatingDays,
            DateTime startDate, DateTime endDate)
        {
            // Declared outside the profile loop, so dates gathered from earlier profiles are
            // applied again for every later profile.
            var daysOfNonOp = new List<DateTime>();
            var daysOfOp = new List<DateTime>();
            // Range dates are text parsed with day before month.
            var ukCulture = new CultureInfo("en-GB");
            foreach (var operatingProfile in operatingProfiles.OrEmptyIfNull())
            {
                // Only the first DaysOfOperation entry and its first WorkingDays reference are
                // used; the code must exist in servicedOrganizations for First to find it.
                var servicedOrgRef = operatingProfile.ServicedOrganisationDayType?.DaysOfOperation
                    ?.FirstOrDefault()?.WorkingDays
                    ?.FirstOrDefault()?.ServicedOrganisationRef;
                var servicedOrg = servicedOrgRef != null
                    ? servicedOrganizations?.First(s => s.OrganisationCode == servicedOrgRef)
                    : null;
                IEnumerable<DateRange> workingDays =
                    servicedOrg == null ? new List<DateRange>() : servicedOrg.WorkingDays.OrEmptyIfNull();

                // The non-operation reference selects an organisation whose Holidays, not
                // WorkingDays, are used.
                servicedOrgRef = operatingProfile.ServicedOrganisationDayType?.DaysOfNonOperation
                    ?.FirstOrDefault()?.WorkingDays
                    ?.FirstOrDefault()?.ServicedOrganisationRef;
                servicedOrg = servicedOrgRef != null
                    ? servicedOrganizations?.First(s => s.OrganisationCode == servicedOrgRef)
                    : null;
                IEnumerable<DateRange> holidays =
                    servicedOrg == null ? new List<DateRange>() : servicedOrg.Holidays.OrEmptyIfNull();

                if (workingDays.Any() || holidays.Any())
                {
                    for (var x = 0; x < NumberOfDaysInWeek; x++)
                    {
                        var date = startDate.AddDays(x);
                        // Maps the weekday to bit 1 << DayOfWeek, so Sunday (0) gives 1 and
                        // Wednesday (3) gives 8; this relies on DaysOfWeek using that layout.
                        var day = (DaysOfWeek)(1 << (int)date.DayOfWeek);
                        // A date counts as inside a range only strictly between its start and end,
                        // so the boundary days themselves are outside. The day is cleared when it
                        // lies outside every working range or inside any holiday range.
                        if (!workingDays
                                .Any(dateRange => DateTime.Parse(dateRange.StartDate, ukCulture) < date &&
                                                  DateTime.Parse(dateRange.EndDate, ukCulture) > date) ||
                            holidays.Any(dateRange =>
                                DateTime.Parse(dateRange.StartDate, ukCulture) < date &&
                                DateTime.Parse(dateRange.EndDate, ukCulture) > date))
                        {
                            operatingDays &= ~day;
                        }
                    }
                }

                // GetOperationDays reinitialises the shared holiday tables on each call, always
                // from the same startDate here.
                operatingProfile.BankHolidayOperations?.ForEach(bh =>
                {
                    bh.DaysOfNonOperations?.ForEach(daysOfNonOperation =>
                    {
                        daysOfNonOp.AddRange(GetOperationDays(daysOfNonOperation, startDate));
                    });

                    bh.DaysOfOperations?.ForEach(daysOfOperation =>
                    {
                        daysOfOp.AddRange(GetOperationDays(daysOfOperation, startDate));
                    });
                });

                // Non-operation and operation below both include startDate itself.
                daysOfNonOp.ForEach(d =>
                {
                    // Only dates in the half-open period from startDate to endDate change the
                    // mask; one bank holiday clears its weekday for the whole week pattern.
                    if (startDate <= d && endDate > d)
                    {
                        var day = (DaysOfWeek)(1 << (int)d.DayOfWeek);
                        operatingDays &= ~day;
                    }
                });


                // Runs after the non-operation pass, so a date listed both ways ends up operating.
                daysOfOp.ForEach(d =>
                {
                    if (startDate <= d && endDate > d)
                    {
                        var day = (DaysOfWeek)(1 << (int)d.DayOfWeek);
                        operatingDays |= day;
                    }
                });

                //This is when there is some sort of operation on a given day
                operatingProfile.SpecialDaysOperations?.ForEach(specialDayOperation =>
                {
                    // Only the first DaysOfNonOperations and DaysOfOperations entries are read.
                    // Operation ranges are applied after non-operation ranges for each day, so
                    // they take precedence, again with strict boundaries.
                    for (var x = 0; x < NumberOfDaysInWeek; x++)
                    {
                        var date = startDate.AddDays(x);
                        var dayOfWeek = (DaysOfWeek)(1 << (int)date.DayOfWeek);
                        
                        // Check for any daysOfNonOperations within date range
                        specialDayOperation.DaysOfNonOperations?
                            .FirstOrDefault()?.DateRanges
                            ?.ForEach(dateRange =>
                            {
                                if (DateTime.Parse(dateRange.StartDate, ukCulture) < date
                                    && DateTime.Parse(dateRange.EndDate, ukCulture) > date)
                                {
                                    operatingDays &= ~dayOfWeek;
                                }
                            });

                        
                        // Check for any daysOfOperations within date range
                        specialDayOperation.DaysOfOperations?
                            .FirstOrDefault()?.DateRanges
                            ?.ForEach(dateRange =>
                            {
                                if (DateTime.Parse(dateRange.StartDate, ukCulture) < date &&
                                    DateTime.Parse(dateRange.EndDate, ukCulture) > date)
                                {
                                    operatingDays |= dayOfWeek;
                                }
                            });
                    }
                });
            }

            return operatingDays;
        }

        /// <summary>
        /// Collects the dates for every holiday flag set on operatingDays, a flag counting as set
        /// when non-null. Overlapping flags, such as AllBankHolidays with ChristmasDay, give
        /// duplicate dates. Callers only turn the dates into weekday bits, so duplicates have no
        /// effect there.
        /// </summary>
        public static List<DateTime> GetOperationDays(OperatingDays operatingDays, DateTime startDate)
        {
            // Must run first because every lookup below reads the tables it rebuilds.
            InitializeBankHolidays(startDate);
            var daysList = new List<DateTime>();

            if (operatingDays.AllBankHolidays != null)
                daysList.AddRange(BankHolidaysCollection["AllBankHolidays"]);

            if (operatingDays.AllHolidaysExceptChristmas != null)
                daysList.AddRange(BankHolidaysCollection["AllHolidaysExceptChristmas"]);

            // Holidays is tested for content, not just null, unlike the other flags.
            if (operatingDays.Holidays.IsNotNullOrEmpty())
                daysList.AddRange(BankHolidaysCollection["Holidays"]);

            if (operatingDays.HolidayMondays != null)
                daysList.AddRange(BankHolidaysCollection["HolidayMondays"]);
            
            if (operatingDays.Christmas != null)
                daysList.AddRange(BankHolidaysCollection["Christmas"]);
           
            if (operatingDays.NewYearsDay != null)
                daysList.Add(BankHolidays["NewYearsDay"]);

            if (operatingDays.Jan2ndScotland != null)
                daysList.Add(BankHolidays["Jan2ndScotland"]);

            if (operatingDays.GoodFriday != null)
                daysList.Add(BankHolidays["GoodFriday"]);

            if (operatingDays.StAndrewsDay != null)
                daysList.Add(BankHolidays["StAndrewsDay"]);

            if (operatingDays.EasterMonday != null)
                daysList.Add(BankHolidays["EasterMonday"]);

            if (operatingDays.MayDay != null)
                daysList.Add(BankHolidays["MayDay"]);

            if (operatingDays.SpringBank != null)
                daysList.Add(BankHolidays["SpringBank"]);

            // Either spelling of the late-summer flag selects the same holiday.
            if (operatingDays.LateSummerHolidayNotScotland != null ||
                operatingDays.LateSummerBankHolidayNotScotland != null)
                daysList.Add(BankHolidays["LateSummerBankHolidayNotScotland"]);

            if (operatingDays.AugustBankHolidayScotland != null)
                daysList.Add(BankHolidays["AugustBankHolidayScotland"]);

            if (operatingDays.ChristmasDay != null)
                daysList.Add(BankHolidays["ChristmasDay"]);

            if (operatingDays.BoxingDay != null)
                daysList.Add(BankHolidays["BoxingDay"]);

            if (operatingDays.ChristmasEve != null)
                daysList.Add(BankHolidays["ChristmasEve"]);

            if (operatingDays.NewYearsEve != null)
                daysList.Add(BankHolidays["NewYearsEve"]);

            // Dates here are parsed with the current thread culture, not the en-GB culture used in
            // FindBankHolidayOperations; entries with a null or empty Date are skipped.
            if (operatingDays.OtherPublicHolidays != null)
                daysList.AddRange(operatingDays.OtherPublicHolidays
                    .Where(x => !String.IsNullOrEmpty(x.Date)).Select(x => DateTime.Parse(x.Date)));

            return daysList;
        }

        /// <summary>
        /// Builds the mask in three stages: a base range, added single days, then removed days.
        /// With MondayToFriday and Saturday set the result is Monday to Saturday.
        /// </summary>
        public static DaysOfWeek FindOperatingDays(WeekDays daysOfWeek)
        {
            // No day data means the service runs every day.
            if (daysOfWeek == null)
                return DaysOfWeek.MondayToSunday;

            var operatingDays = (DaysOfWeek)0;

            // Only the first range flag found in this order is used, so MondayToFriday overrides
            // any of the others.
            if (daysOfWeek.MondayToFriday != null)
                operatingDays = DaysOfWeek.MondayToFriday;
            else if (daysOfWeek.MondayToSaturday != null)
                operatingDays = DaysOfWeek.MondayToSaturday;
            else if (daysOfWeek.MondayToSunday != null)
                operatingDays = DaysOfWeek.MondayToSunday;
            else if (daysOfWeek.Weekend != null)
                operatingDays = DaysOfWeek.Weekend;

            // Case some confusing operations, i.e. only runs on Mon AND NOT saturday
            if (daysOfWeek.Monday != null)
                operatingDays |= DaysOfWeek.Monday;
            if (daysOfWeek.Tuesday != null)
                operatingDays |= DaysOfWeek.Tuesday;
            if (daysOfWeek.Wednesday != null)
                operatingDays |= DaysOfWeek.Wednesday;
            if (daysOfWeek.Thursday != null)
                operatingDays |= DaysOfWeek.Thursday;
            if (daysOfWeek.Friday != null)
                operatingDays |= DaysOfWeek.Friday;
            if (daysOfWeek.Saturday != null)
                operatingDays |= DaysOfWeek.Saturday;
            if (daysOfWeek.Sunday != null)
                operatingDays |= DaysOfWeek.Sunday;

            // With only exclusions given, such as NotSaturday alone, the base becomes every day so
            // that the removals below leave Sunday to Friday.
            if (operatingDays == DaysOfWeek.None)
                operatingDays = DaysOfWeek.MondayToSunday;

            // Exclusions run last, so they override both the range and the single days.
            if (daysOfWeek.NotMonday != null)
                operatingDays &= ~DaysOfWeek.Monday;
            if (daysOfWeek.NotTuesday != null)
                operatingDays &= ~DaysOfWeek.Tuesday;
            if (daysOfWeek.NotWednesday != null)
                operatingDays &= ~DaysOfWeek.Wednesday;
            if (daysOfWeek.NotThursday != null)
                operatingDays &= ~DaysOfWeek.Thursday;
            if (daysOfWeek.NotFriday != null)
                operatingDays &= ~DaysOfWeek.Friday;
            if (daysOfWeek.NotSaturday != null)
                operatingDays &= ~DaysOfWeek.Saturday;
            if (daysOfWeek.NotSunday != null)
                operatingDays &= ~DaysOfWeek.Sunday;

            return operatingDays;
        }

        /// <summary>
        /// Looks up the vehicle name, falls back to the "unknown" entry, and otherwise keeps Bus.
        /// Mapped values are parsed ignoring case, and a value that names no VehicleType member
        /// makes Enum.Parse throw.
        /// </summary>
        public static VehicleType GetVehicleType(Dictionary<string, string> vehicleMapping, string vehicleType)
        {
            var resultVehicleType = VehicleType.Bus;

            if (vehicleMapping == null)
                return resultVehicleType;

            if (vehicleMapping.ContainsKey(vehicleType))
            {
                var vehicleTypeStr = vehicleMapping[vehicleType];
                resultVehicleType =
                    (VehicleType)Enum.Parse(typeof(VehicleType), vehicleTypeStr, true);
            }
            else if (vehicleMapping.ContainsKey("unknown"))
            {
                var vehicleTypeStr = vehicleMapping["unknown"];
                resultVehicleType =
                    (VehicleType)Enum.Parse(typeof(VehicleType), vehicleTypeStr, true);
            }

            return resultVehicleType;
        }

        /// <summary>
        /// Returns false when the period ends at or before serviceStart, or starts after
        /// serviceEnd. A period ending exactly at serviceStart counts as no overlap, while one
        /// starting exactly at serviceEnd counts as an overlap.
        /// </summary>
        public static bool LiesWithinOperatingPeriod(DateTime start, DateTime end,
            DateTime serviceStart, DateTime serviceEnd)
        {
            // If all ends before the service begins, or all begins after the service ends, then there is no intersection
            if (start <= serviceStart && end <= serviceStart)
                return false;
            else if (start > serviceEnd)
                return false;
            else
                return true;
        }
    }
}
