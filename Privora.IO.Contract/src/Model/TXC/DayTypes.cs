using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace Privora.IO.Contract
{
    /// <summary>
    /// DaysOfWeek: each day or day group present in the XML is an empty element, read as "" (absent
    /// ones stay null).
    /// </summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class WeekDays
    {
        public string Monday { get; set; }
        public string Tuesday { get; set; }
        public string Wednesday { get; set; }
        public string Thursday { get; set; }
        public string Friday { get; set; }
        public string Saturday { get; set; }
        public string Sunday { get; set; }
        /// <summary>
        /// Groups are kept as their own properties; nothing here sets the single days from them.
        /// </summary>
        public string MondayToFriday { get; set; }
        public string MondayToSaturday { get; set; }
        public string MondayToSunday { get; set; }
        public string NotMonday { get; set; }
        public string NotTuesday { get; set; }
        public string NotWednesday { get; set; }
        public string NotThursday { get; set; }
        public string NotFriday { get; set; }
        public string NotSaturday { get; set; }
        public string NotSunday { get; set; }
        public string Weekend { get; set; }
    }

    /// <summary>SpecialDaysOperation and BankHolidayOperation of an operating profile.</summary>
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class SpecialDayOperation
    {
        /// <summary>
        /// DaysOfOperation elements repeat directly, with no wrapper element, and are read into
        /// this list.
        /// </summary>
        [XmlElement("DaysOfOperation")]
        public List<OperatingDays> DaysOfOperations { get; set; }

        [XmlElement("DaysOfNonOperation")]
        public List<OperatingDays> DaysOfNonOperations { get; set; }

        /// <summary>
        /// Lists start empty, so Merge and readers see no null here; XmlSerializer adds read items
        /// to the existing list.
        /// </summary>
        public SpecialDayOperation()
        {
            DaysOfOperations = new List<OperatingDays>();
            DaysOfNonOperations = new List<OperatingDays>();
        }

        /// <summary>
        /// second must not be null; a null list inside it is allowed.
        /// </summary>
        public void Merge(SpecialDayOperation second)
        {
            DaysOfOperations = MergeDays(DaysOfOperations, second.DaysOfOperations);
            DaysOfNonOperations = MergeDays(DaysOfNonOperations, second.DaysOfNonOperations);
        }

        /// <summary>
        /// Returns first as is when second is null or empty, even if first is null. If first is
        /// null or empty, returns a new list holding second's items. Otherwise every item of second
        /// is merged into first's first item, e.g. [A, B] with [C, D] gives [A, B] with C and D
        /// merged into A.
        /// </summary>
        internal static List<OperatingDays> MergeDays(List<OperatingDays> first, List<OperatingDays> second)
        {
            if (second == null || !second.Any())
                return first;
            if (first == null || !first.Any())
                return new List<OperatingDays>(second);
            foreach (var days in second)
                first.First().Merge(days);
            return first;
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class ServicedOrganisationDayType
    {
        /// <summary>
        /// Not initialised, so these stay null until read; MergeDays accepts null on either side.
        /// </summary>
        [XmlElement("DaysOfOperation")]
        public List<OperatingDays> DaysOfOperation { get; set; }

        [XmlElement("DaysOfNonOperation")]
        public List<OperatingDays> DaysOfNonOperation { get; set; }

        public void Merge(ServicedOrganisationDayType second)
        {
            DaysOfOperation = SpecialDayOperation.MergeDays(DaysOfOperation, second.DaysOfOperation);
            DaysOfNonOperation = SpecialDayOperation.MergeDays(DaysOfNonOperation, second.DaysOfNonOperation);
        }
    }

    /// <summary>WorkingDays or Holidays of a day type: the serviced organisation it refers to.</summary>
    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class ServiceOrganisationRef
    {
        public string ServicedOrganisationRef { get; set; }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class ServicedOrganisation
    {
        public string OrganisationCode { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// WorkingDays wraps its DateRange children; null items are not written.
        /// </summary>
        [XmlArrayItem("DateRange", typeof(DateRange), IsNullable = false)]
        public List<DateRange> WorkingDays { get; set; }

        [XmlArrayItem("DateRange", typeof(DateRange), IsNullable = false)]
        public List<DateRange> Holidays { get; set; }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class ServiceCalendar
    {
        public ServiceCalendarCalendarPeriod CalendarPeriod { get; set; }

        [XmlArrayItem("OperatingDay", typeof(ServiceCalendarOperatingDay), IsNullable = false)]
        public List<ServiceCalendarOperatingDay> OperatingDays { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class ServiceCalendarCalendarPeriod
    {
        /// <summary>
        /// xs:date: only the date part is read and written.
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime StartDate { get; set; }

        [XmlElement(DataType = "date")]
        public DateTime EndDate { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class ServiceCalendarOperatingDay
    {
        [XmlElement(DataType = "date")]
        public DateTime Date { get; set; }

        public ServiceCalendarOperatingDayServiceDayAssignment ServiceDayAssignment { get; set; }
    }

    [Serializable]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class ServiceCalendarOperatingDayServiceDayAssignment
    {
        public string UnspecifiedService { get; set; }

        /// <summary>
        /// VehicleJourneyRef elements repeat directly, with no wrapper element.
        /// </summary>
        [XmlElement("VehicleJourneyRef")]
        public List<string> VehicleJourneyRefs { get; set; }
    }
}
