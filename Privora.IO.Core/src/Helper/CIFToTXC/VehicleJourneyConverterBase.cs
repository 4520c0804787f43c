/*
 * Builds the parts of a TXC vehicle journey that do not depend on the weekly pattern: identifying
 * fields and master reference, vehicle type, deduplicated notes, and one operating profile. The
 * profile combines serviced-organisation term days, the weekly pattern from the abstract
 * SetRegularDayType, bank holiday rules and special-day ranges. Special days come from QE
 * exception lines. When the journey's own start or end date differs from the service period, they
 * also come from the parts of that period the journey does not cover, which become non-operation
 * ranges. Data shared across journeys (master journeys, QV vehicle type lines, serviced
 * organisation codes) is read from the options field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Core.Helper.CIFToTXCPTI;
using PointMap;

namespace Privora.IO.Core.Helper.CIFToTXC
{
    public abstract class VehicleJourneyConverterBase
    {
        protected readonly ITXCVehicleJourneyBaseOptions<TXCVehicleJourneyBaseOptions> _tXCVehicleJourneyOptions;

        public abstract WeekDays SetRegularDayType(QSGroup journey);

        public VehicleJourneyConverterBase(ITXCVehicleJourneyBaseOptions<TXCVehicleJourneyBaseOptions> tXCVehicleJourneyOptions)
        {
            _tXCVehicleJourneyOptions = tXCVehicleJourneyOptions;
        }

        /// <summary>
        /// VehicleJourneyRef is null when the journey's identifier matches its master's, and
        /// otherwise holds the master's identifier. A master with the journey's MasterJourneyId
        /// must exist, since First throws without one. Only the first operating period supplies the
        /// service dates, and an empty EndDate makes the service open-ended. DepartureTime is the
        /// TimeSpan text of the time of day, e.g. 07:30:00.
        /// </summary>
        protected VehicleJourney ConvertToTXCVehicleJourney(QsVehicleJourney journey, string serviceCode, string lineRef, List<DateRange> operatingPeriods)
        {
            var vehicleJourney = new VehicleJourney
            {
                PrivateCode = journey.Header.JourneyIdentifier,
                OperatorRef = null,
                VehicleJourneyCode = journey.Header.JourneyIdentifier,
                ServiceRef = serviceCode,
                LineRef = lineRef,
                VehicleJourneyRef = journey.Header.JourneyIdentifier.Equals(_tXCVehicleJourneyOptions.MasterJourneys.First(m => m.MasterJourneyId.Equals(journey.MasterJourneyId)).Header.JourneyIdentifier) ? null : _tXCVehicleJourneyOptions.MasterJourneys.First(m => m.MasterJourneyId.Equals(journey.MasterJourneyId)).Header.JourneyIdentifier,
                DepartureTime = journey.DepartureTime.TimeOfDay.ToString(),
                OperatingProfiles = SetOperatingProfile(journey, DateTime.Parse(operatingPeriods.First().StartDate, CultureInfo.InvariantCulture), string.IsNullOrEmpty(operatingPeriods.First().EndDate) ? (DateTime?)null : DateTime.Parse(operatingPeriods.First().EndDate, CultureInfo.InvariantCulture))
            };

            return vehicleJourney;
        }

        /// <summary>
        /// The description is the long name from the first QV line whose short type matches; with
        /// no match, the short code serves as its own description.
        /// </summary>
        protected void FillVehicleJourneyOperational(QsVehicleJourney journey, VehicleJourney vehicleJourney)
        {
            var qvLines = _tXCVehicleJourneyOptions.QVLines.Where(l => l.ShortType == journey.Header.VehicleType).ToArray();
            var longVehicleType = qvLines.Any() ? qvLines.First().LongType : journey.Header.VehicleType;
            vehicleJourney.Operationals = new List<Operational>()
            {
                new Operational()
                {
                    VehicleTypes = new List<VehicleType>()
                    {
                        new VehicleType()
                        {
                            VehicleTypeCode = journey.Header.VehicleType,
                            Description = longVehicleType
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Notes is left untouched when the journey has none. Duplicates are detected by a
        /// code-plus-text key built before trimming. An exact repeat is therefore added once, but
        /// two notes that differ only in surrounding spaces both survive.
        /// </summary>
        protected void SetNotes(QSGroup journey, VehicleJourney vehicleJourney)
        {
            if (journey.Notes == null || !journey.Notes.Any())
            {
                return;
            }

            vehicleJourney.Notes = new List<Note>();
            List<string> notes = new List<string>();
            foreach (var note in journey.Notes.Where(note => !notes.Contains(note.NoteCode + "___" + note.NoteText)))
            {
                notes.Add(note.NoteCode + "___" + note.NoteText);
                vehicleJourney.Notes.Add(new Note()
                {
                    Code = note.NoteCode.Trim(),
                    Text = note.NoteText.Trim()
                });
            }
        }

        protected List<OperatingProfile> SetOperatingProfile(QSGroup journey, DateTime serviceStartDate, DateTime? serviceEndDate)
        {
            var operatingProfiles = new List<OperatingProfile>();
            // Subtract(...).Days counts whole days, so differences of less than a day are ignored.
            // The end-date check applies only when the service has an end date.
            bool isVehicleJourneyDateDifferentThanServiceDate = !string.IsNullOrEmpty(serviceEndDate?.ToString("yyyy-MM-dd")) && journey.Header.EndDateOfOperation.Subtract(serviceEndDate.Value).Days != 0;
            // When set, this forces a SpecialDaysOperations element even without exception lines,
            // so the journey's own run is described.
            bool dateDifferentWithService = (journey.Header.StartDateOfOperation.Subtract(serviceStartDate).Days != 0) || isVehicleJourneyDateDifferentThanServiceDate;
            // Serviced organisation days are linked only when the ZJ line's term code is one of
            // the known SoCodes.
            var operatingProfile = new OperatingProfile()
            {
                ServicedOrganisationDayType = journey.ZjLine != null && _tXCVehicleJourneyOptions.SoCodes.Contains(journey.ZjLine.TermCode)
                                  ? SetServicedOrganisationDayType(journey.ZjLine.TermCode)
                                  : null,
                DaysOfWeek = journey.Header.BankHoliday == CIFBankHolidayType.B ? null : new List<WeekDays>() { SetRegularDayType(journey) },
                DaysOfOperations = string.IsNullOrEmpty(journey.Header.SchoolTermTime) || !(journey.Header.SchoolTermTime != " ") ? null : new List<OperatingDays>() { null },
                SpecialDaysOperations = !journey.ExceptionLines.Any() && !dateDifferentWithService ? null : new List<SpecialDayOperation>() { SetSpecialDaysOperations(journey, serviceStartDate, serviceEndDate, dateDifferentWithService) },
                RegularDayTypes = journey.Header.BankHoliday == CIFBankHolidayType.B ? new List<RegularDayType>() { new RegularDayType() { HolidaysOnly = string.Empty, DaysOfWeek = null } } : null,
                BankHolidayOperations = journey.Header.BankHoliday != CIFBankHolidayType.Blank ?
                new List<SpecialDayOperation>()
                {
                    new SpecialDayOperation()
                    {
                        // B (bank holidays only) drops the weekly pattern for HolidaysOnly and,
                        // like A (also on bank holidays), runs on all bank holidays. X instead
                        // stops on all bank holidays. Blank adds no bank holiday element.
                        DaysOfOperations = (journey.Header.BankHoliday == CIFBankHolidayType.A || journey.Header.BankHoliday == CIFBankHolidayType.B) ? new List<OperatingDays>() {
                            new OperatingDays()
                            {
                                AllBankHolidays = string.Empty
                            }
                        } : null,
                        DaysOfNonOperations = (journey.Header.BankHoliday == CIFBankHolidayType.X) ?
                        new List<OperatingDays>() { new OperatingDays { AllBankHolidays = string.Empty } } :
                        null
                    }
                } : null,
            };

            operatingProfiles.Add(operatingProfile);
            return operatingProfiles;
        }

        /// <summary>
        /// Adds the journey's own date range to the first operating-days entry of a copy of the
        /// existing operate list and merges it with any overlapping ranges. Every part of the
        /// service period outside those ranges then becomes non-operation. Example in day numbers:
        /// a service on days 1–30 and a journey on days 10–20 give non-operation ranges 1–9 and
        /// 21–30.
        /// </summary>
        private static void AddVehicleJourneyWorkingDateIfItsDiffrenetByServiceWorkingDate(QSGroup journey, SpecialDayOperation sdo, DateTime serviceStartDate, DateTime? serviceEndDate)
        {
            var doos = sdo.DaysOfOperations.Clone();

            if (doos == null || doos.Count == 0)
            {
                doos = new List<OperatingDays>() { new OperatingDays() { DateRanges = new List<DateRange>() } };
            }

            OperatingDays days = doos.FirstOrDefault();
            days?.DateRanges.Add(new DateRange(journey.Header.StartDateOfOperation, journey.Header.EndDateOfOperation));

            if (days != null)
            {
                days.DateRanges = MergeDateTimes(days.DateRanges).ToList();
            }

            if (sdo.DaysOfNonOperations == null || sdo.DaysOfNonOperations.Count == 0)
            {
                sdo.DaysOfNonOperations = new List<OperatingDays>() { new OperatingDays() { DateRanges = new List<DateRange>() } };
            }

            OperatingDays doDays = sdo.DaysOfNonOperations.FirstOrDefault();
            if (doDays != null && days != null)
            {
                // Index 0 produces the leading gap from the service start to the day before the
                // first range. When the first range starts on the service start date there is no
                // leading gap, so the loop begins with the gap between ranges 0 and 1.
                for (int i = (days.DateRanges.First().StartDate == serviceStartDate.ToString("yyyy-MM-dd") ? 1 : 0); i < days.DateRanges.Count; i++)
                {
                    var gapStart = i == 0 ? serviceStartDate : DateTime.Parse(days.DateRanges[i - 1].EndDate).AddDays(1);
                    var gapEnd = DateTime.Parse(days.DateRanges[i].StartDate).AddDays(-1);
                    // Touching ranges (one ends on day 5, the next starts on day 6) give a
                    // gapStart after gapEnd, so nothing is added.
                    if (gapStart <= gapEnd)
                    {
                        doDays.DateRanges.Add(new DateRange(gapStart, gapEnd));
                    }
                }

                // An open-ended service has no tail gap.
                if (serviceEndDate.HasValue)
                {
                    var lastDateRange = DateTime.Parse(days.DateRanges.Last().EndDate);
                    if (lastDateRange < serviceEndDate)
                    {
                        doDays.DateRanges.Add(new DateRange(DateTime.Parse(days.DateRanges.Last().EndDate).AddDays(1), DateTime.Parse(!string.IsNullOrEmpty(serviceEndDate?.ToString("yyyy-MM-dd")) ? serviceEndDate?.ToString("yyyy-MM-dd") : string.Empty)));
                    }
                }
            }

            // Setting the list to null keeps an empty non-operation element out of the output.
            if (!doDays.DateRanges.Any())
            {
                sdo.DaysOfNonOperations = null;
            }
        }

        /// <summary>
        /// Only Operate and NotOperate codes are handled. Each adds its exceptional period,
        /// formatted yyyy-MM-dd and labelled QE Line, to the first entry of the matching list,
        /// creating that list when first needed. Other codes are ignored.
        /// </summary>
        private static void ConvertExceptions(QSGroup journey, SpecialDayOperation result)
        {
            foreach (var exception in journey.ExceptionLines)
            {
                switch (exception.OperationCode)
                {
                    case CIFQEOperationCode.Operate:
                        if (result.DaysOfOperations == null || result.DaysOfOperations.Count == 0)
                        {
                            result.DaysOfOperations = new List<OperatingDays>() { new OperatingDays() { DateRanges = new List<DateRange>() } };
                        }
                        result.DaysOfOperations.FirstOrDefault()?.DateRanges.Add(new DateRange(exception.StartOfExceptionalPeriod.ToString("yyyy-MM-dd"), exception.EndOfExceptionalPeriod.ToString("yyyy-MM-dd"), "QE Line"));
                        break;
                    case CIFQEOperationCode.NotOperate:
                        if (result.DaysOfNonOperations == null || result.DaysOfNonOperations.Count == 0)
                        {
                            result.DaysOfNonOperations = new List<OperatingDays>() { new OperatingDays() { DateRanges = new List<DateRange>() } };
                        }
                        result.DaysOfNonOperations.FirstOrDefault()?.DateRanges.Add(new DateRange(exception.StartOfExceptionalPeriod.ToString("yyyy-MM-dd"), exception.EndOfExceptionalPeriod.ToString("yyyy-MM-dd"), "QE Line"));
                        break;
                }
            }

        }

        /// <summary>
        /// Parses the stored date strings on each access so that ranges can be compared as dates.
        /// </summary>
        private class DatePeriod : DateRange
        {
            public DatePeriod(string startDate, string endDate) : base()
            {
                StartDate = startDate;
                EndDate = endDate;
            }

            public DateTime End => DateTime.Parse(EndDate);

            public DateTime Start => DateTime.Parse(StartDate);
        }

        /// <summary>
        /// Sorts ranges by their StartDate text, which is date order for yyyy-MM-dd strings. Each
        /// range that overlaps or shares a day with the next is folded into that next range,
        /// widening its end and appending its Note and Description. Because folding moves forward,
        /// a chain collapses into its last range: 1–5, 4–8, 10–12 becomes 1–8 and 10–12. Days 1–5
        /// and 6–8 stay separate.
        /// </summary>
        private static IEnumerable<DateRange> MergeDateTimes(IEnumerable<DateRange> dates)
        {
            // Zero or one range is returned as given, not rebuilt.
            if (dates.Count() <= 1)
            {
                return dates;
            }

            var dateRanges = dates.Select(d => new DatePeriod(d.StartDate, d.EndDate)).ToList();
            var lists = dateRanges.OrderBy(r => r.StartDate).ToList();
            List<int> removeList = new List<int>();

            for (var i = 0; i < lists.Count() - 1; i++)
            {
                if (lists[i].End >= lists[i + 1].Start)
                {
                    lists[i + 1].EndDate = lists[i].End > lists[i + 1].End ? lists[i].EndDate : lists[i + 1].EndDate;
                    lists[i + 1].StartDate = lists[i].StartDate;
                    lists[i + 1].Description += " " + lists[i].Description;
                    lists[i + 1].Note += " " + lists[i].Note;

                    removeList.Add(i);
                }
            }

            // Removing from the highest index down keeps the lower indexes still to be removed
            // valid.
            foreach (var i in removeList.OrderByDescending(i => i))
            {
                lists.RemoveAt(i);
            }
            return lists.Select(d => new DateRange(d.Start, d.End, d.Note, d.Description)).ToList();
        }

        /// <summary>
        /// Marks the journey as working on the days of the serviced organisation named by the term
        /// code.
        /// </summary>
        private static ServicedOrganisationDayType SetServicedOrganisationDayType(string termCode)
        {
            return new ServicedOrganisationDayType()
            {
                DaysOfOperation = new List<OperatingDays>() { new OperatingDays() { WorkingDays = new List<ServiceOrganisationRef>() { new ServiceOrganisationRef() { ServicedOrganisationRef = termCode } } } }
            };
        }

        /// <summary>
        /// Exceptions are converted first. The gap step then starts from their operate ranges and
        /// appends its gaps after their non-operation ranges.
        /// </summary>
        private static SpecialDayOperation SetSpecialDaysOperations(QSGroup journey, DateTime serviceStartDate, DateTime? serviceEndDate, bool dateDifferentWithService)
        {
            var result = new SpecialDayOperation();
            ConvertExceptions(journey, result);

            if (dateDifferentWithService)
            {
                AddVehicleJourneyWorkingDateIfItsDiffrenetByServiceWorkingDate(journey, result, serviceStartDate, serviceEndDate);
            }
            return result;
        }
    }
}
