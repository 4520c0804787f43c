using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Contract
{
    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.transxchange.org.uk/", AnonymousType = true)]
    [XmlRootAttribute(Namespace = "http://www.transxchange.org.uk/", IsNullable = false)]
    public class AssistanceService {
        
        public string AssistanceServiceType {
            get;
            set;
        }

        public string AssistanceAvailability {
            get;
            set;
        }

        public string AccessibilityTrainedStaff {
            get;
            set;
        }

        [XmlAttribute("id")]
        public string Id {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }

        public DayType Availability {
            get;
            set;
        }

        public string Staffing {
            get;
            set;
        }

        public string AccessibilityTools {
            get;
            set;
        }

        public string Languages {
            get;
            set;
        }

        public string EmergencyServices {
            get;
            set;
        }
    }

    
    [SerializableAttribute()]
    public class ContactTelephoneNumber {
        
        public string TelNationalNumber {
            get;
            set;
        }
    }

    
    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.transxchange.org.uk/", AnonymousType = true)]
    [XmlRootAttribute(Namespace = "http://www.transxchange.org.uk/", IsNullable = false)]
    public class DateRange {
        
        public virtual string StartDate {
            get;
            set;
        }

        public virtual string EndDate {
            get;
            set;
        }

        public virtual string Note {
            get;
            set;
        }
        
        public virtual string Description {
            get;
            set;
        }
        
        /// <summary>
        /// custom construct for passing in DateTime objects
        /// </summary>
        public DateRange(DateTime start, DateTime end, string note = null, string description = null)
        {
            StartDate = start == DateTime.MaxValue ? "2099-12-31" : start.ToString("yyyy-MM-dd");
            EndDate = end == DateTime.MaxValue ? "2099-12-31" : end.ToString("yyyy-MM-dd");
            Note = note;
            Description = description;
        }
        public DateRange(string start, string end, string note = null, string description = null)
        {
            StartDate = start;
            EndDate = end;
            Note = note;
            Description = description;
        }

        public DateRange()
        {
        }
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.transxchange.org.uk/", AnonymousType = true)]
    [XmlRootAttribute(Namespace = "http://www.transxchange.org.uk/", IsNullable = false)]
    public class DayType {
        
        [XmlElementAttribute("DaysOfWeek")]
        public List<WeekDays> DaysOfWeek {
            get;
            set;
        }

        public Timeband Timeband {
            get;
            set;
        }

        public DayType()
        {
            DaysOfWeek = new List<WeekDays>();
        }

        [System.Runtime.Serialization.OnSerializing]
        void OnSerializing(System.Runtime.Serialization.StreamingContext sc)
        {
            DaysOfWeek = (DaysOfWeek != null) && DaysOfWeek.Any() ? DaysOfWeek : null;
        }
    }

    [SerializableAttribute()]
    public class Timeband {
        
        public string StartTime {
            get;
            set;
        }

        public string EndTime {
            get;
            set;
        }

        public string DayOffset {
            get;
            set;
        }
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.transxchange.org.uk/", AnonymousType = true)]
    [XmlRootAttribute(Namespace = "http://www.transxchange.org.uk/", IsNullable = false)]
    public class From
    {
        public string WaitTime
        {
            get;
            set;
        }

        public string Activity
        {
            get;
            set;
        }

        public string DynamicDestinationDisplay
        {
            get;
            set;
        }

        public string StopPointRef
        {
            get;
            set;
        }

        public string TimingStatus
        {
            get;
            set;
        }

        [XmlAttributeAttribute()]
        public string SequenceNumber
        {
            get;
            set;
        }

        [XmlArrayItemAttribute("Via", typeof(string), IsNullable = true)]
        public string[] Vias
        {
            get;
            set;
        }

        public string StopOnlyOnRequest
        {
            get;
            set;
        }

        public string Note
        {
            get;
            set;
        }

        public StopAccessibility StopAccessibility
        {
            get;
            set;
        }

        public bool IsEqual(From second)
        {
            return (WaitTime == second.WaitTime) &&
                (Activity == second.Activity) &&
                (StopPointRef == second.StopPointRef) &&
                (TimingStatus == second.TimingStatus) &&
                (SequenceNumber == second.SequenceNumber);
        }
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.transxchange.org.uk/", AnonymousType = true)]
    public class JourneyPattern
    {
        public string DestinationDisplay
        {
            get;
            set;
        }

        public string Direction
        {
            get;
            set;
        }

        [XmlElementAttribute("Operational", IsNullable = true)]
        public List<Operational> Operationals
        {
            get;
            set;
        }

        public string RouteRef
        {
            get;
            set;
        }

        [XmlElementAttribute("JourneyPatternSectionRefs", IsNullable = true)]
        public List<JourneyPatternSectionRefs> JourneyPatternSectionRefs
        {
            get;
            set;
        }

        [XmlAttributeAttribute("id")]
        public string Id
        {
            get;
            set;
        }

        /// <summary>
        /// Strip out empty destination displays
        /// </summary>
        [System.Runtime.Serialization.OnSerializing]
        void OnSerializing(System.Runtime.Serialization.StreamingContext sc)
        {
            DestinationDisplay = string.IsNullOrEmpty(DestinationDisplay) ? null : DestinationDisplay;
        }
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.transxchange.org.uk/", AnonymousType = true)]
    public class JourneyPatternInterchange
    {
        public string ServiceCode
        {
            get;
            set;
        }

        public string MinInterchangeTime
        {
            get;
            set;
        }

        public string MaxInterchangeTime
        {
            get;
            set;
        }

        public string TransferMode
        {
            get;
            set;
        }

        [XmlElementAttribute("ValidityPeriod")]
        public List<DateRange> ValidityPeriod
        {
            get;
            set;
        }

        public string InterchangeActivity
        {
            get;
            set;
        }

        public string InboundJourneyPatternRef
        {
            get;
            set;
        }

        public string InboundStopUsageRef
        {
            get;
            set;
        }

        public string OutboundJourneyPatternRef
        {
            get;
            set;
        }

        public string OutboundStopUsageRef
        {
            get;
            set;
        }

        [XmlAttributeAttribute("id")]
        public string Id
        {
            get;
            set;
        }
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.transxchange.org.uk/", AnonymousType = true)]
    public class JourneyPatternSection
    {
        [XmlElementAttribute("JourneyPatternTimingLink")]
        public List<JourneyPatternTimingLink> JourneyPatternTimingLinks
        {
            get;
            set;
        }

        [XmlAttributeAttribute("id")]
        public string Id
        {
            get;
            set;
        }


        public bool IsEqual(JourneyPatternSection second)
        {
            if (JourneyPatternTimingLinks.Count != second.JourneyPatternTimingLinks.Count)
            {
                return false;
            }

            return !JourneyPatternTimingLinks
                .Where((t, i) => t.Direction != second.JourneyPatternTimingLinks[i].Direction ||
                                 t.RunTime != second.JourneyPatternTimingLinks[i].RunTime ||
                                 t.RouteLinkRef != second.JourneyPatternTimingLinks[i].RouteLinkRef ||
                                 !t.Froms[0].IsEqual(second.JourneyPatternTimingLinks[i].Froms[0]) ||
                                 !t.Tos[0].IsEqual(second.JourneyPatternTimingLinks[i].Tos[0])).Any();
        }
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.transxchange.org.uk/", AnonymousType = true)]
    public class JourneyPatternTimingLink
    {
        public string JourneyPatternTimingLinkRef
        {
            get;
            set;
        }

        [XmlElementAttribute("From")]
        public List<From> Froms
        {
            get;
            set;
        }

        [XmlElementAttribute("To")]
        public List<To> Tos
        {
            get;
            set;
        }

        public string RouteLinkRef
        {
            get;
            set;
        }

        public string Direction
        {
            get;
            set;
        }

        public string RunTime
        {
            get;
            set;
        }

        [XmlAttributeAttribute("id")]
        public string Id
        {
            get;
            set;
        }
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.transxchange.org.uk/", AnonymousType = true)]
    public class VehicleJourneyTimingLink
    {
        public string JourneyPatternTimingLinkRef
        {
            get;
            set;
        }

        public string RunTime
        {
            get;
            set;
        }

        [XmlElementAttribute("From")]
        public List<From> Froms
        {
            get;
            set;
        }

        [XmlElementAttribute("To")]
        public List<To> Tos
        {
            get;
            set;
        }

        public string RouteLinkRef
        {
            get;
            set;
        }

        public string Direction
        {
            get;
            set;
        }

        [XmlAttributeAttribute("id")]
        public string Id
        {
            get;
            set;
        }
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.transxchange.org.uk/", AnonymousType = true)]
    public class Note
    {
        [XmlElementAttribute("NoteCode")]
        public string Code
        {
            get;
            set;
        }

        [XmlElementAttribute("NoteText")]
        public string Text
        {
            get;
            set;
        }
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.transxchange.org.uk/", AnonymousType = true)]
    [XmlRootAttribute(Namespace = "http://www.transxchange.org.uk/", IsNullable = false)]
    public class OperatingDays
    {
        public OperatingDays()
        {
            WorkingDays = new List<ServiceOrganisationRef>();
            Holidays = new List<ServiceOrganisationRef>();
            DateRanges = new List<DateRange>();
        }
        [XmlElementAttribute("WorkingDays")]
        public List<ServiceOrganisationRef> WorkingDays
        {
            get;
            set;
        }

        [XmlElementAttribute("Holidays")]
        public List<ServiceOrganisationRef> Holidays
        {
            get;
            set;
        }

        [XmlElementAttribute("DateRange")]
        public List<DateRange> DateRanges
        {
            get;
            set;
        }

        public string AllBankHolidays
        {
            get;
            set;
        }

        public string Christmas
        {
            get;
            set;
        }

        public string ChristmasDay
        {
            get;
            set;
        }

        public string BoxingDay
        {
            get;
            set;
        }

        public string AllHolidaysExceptChristmas
        {
            get;
            set;
        }

        public string GoodFriday
        {
            get;
            set;
        }

        public string NewYearsDay
        {
            get;
            set;
        }

        public string Jan2ndScotland
        {
            get;
            set;
        }

        public string HolidayMondays
        {
            get;
            set;
        }

        public string LateSummerBankHolidayNotScotland
        {
            get;
            set;
        }

        public string MayDay
        {
            get;
            set;
        }

        public string EasterMonday
        {
            get;
            set;
        }

        public string SpringBank
        {
            get;
            set;
        }

        public string LateSummerHolidayNotScotland
        {
            get;
            set;
        }

        public string AugustBankHolidayScotland
        {
            get;
            set;
        }

        public string DisplacementHolidays
        {
            get;
            set;
        }

        public string ChristmasDayHoliday
        {
            get;
            set;
        }

        public string BoxingDayHoliday
        {
            get;
            set;
        }

        public string NewYearsDayHoliday
        {
            get;
            set;
        }

        public string StAndrewsDay
        {
            get;
            set;
        }

        public string StAndrewsDayHoliday
        {
            get;
            set;
        }

        public string Jan2ndScotlandHoliday
        {
            get;
            set;
        }

        public string EarlyRunOff
        {
            get;
            set;
        }

        [XmlElementAttribute("OtherPublicHoliday")]
        public List<OtherPublicHoliday> OtherPublicHolidays
        {
            get;
            set;
        }

        public string ChristmasEve
        {
            get;
            set;
        }

        public string NewYearsEve
        {
            get;
            set;
        }

        public void Merge(OperatingDays second)
        {
            if (second.WorkingDays != null)
            {
                foreach (var wd in
                    second.WorkingDays.Where(wd => WorkingDays.All(w => w.ServicedOrganisationRef != wd.ServicedOrganisationRef)))
                {
                    WorkingDays.Add(wd);
                }
            }

            if (second.Holidays != null)
            {
                foreach (var hd in
                        second.Holidays.Where(hd => Holidays.All(h => h.ServicedOrganisationRef != hd.ServicedOrganisationRef)))
                {
                    Holidays.Add(hd);
                }
            }

            if (second.DateRanges != null)
            {
                foreach (var dr in
                        second.DateRanges.Where(dr => !DateRanges.Any(d => d.EndDate == dr.EndDate && d.StartDate == dr.StartDate && d.Note == dr.Note)))
                {
                    DateRanges.Add(dr);
                }
            }

            AllBankHolidays = second.AllBankHolidays ?? AllBankHolidays;
            Christmas = second.Christmas ?? Christmas;
            ChristmasDay = second.ChristmasDay ?? ChristmasDay;
            BoxingDay = second.BoxingDay ?? BoxingDay;
            AllHolidaysExceptChristmas = second.AllHolidaysExceptChristmas ?? AllHolidaysExceptChristmas;
            GoodFriday = second.GoodFriday ?? GoodFriday;
            NewYearsDay = second.NewYearsDay ?? NewYearsDay;
            Jan2ndScotland = second.Jan2ndScotland ?? Jan2ndScotland;
            HolidayMondays = second.HolidayMondays ?? HolidayMondays;
            LateSummerBankHolidayNotScotland = second.LateSummerBankHolidayNotScotland ?? LateSummerBankHolidayNotScotland;
            MayDay = second.MayDay ?? MayDay;
            EasterMonday = second.EasterMonday ?? EasterMonday;
            SpringBank = second.SpringBank ?? SpringBank;
            LateSummerHolidayNotScotland = second.LateSummerHolidayNotScotland ?? LateSummerHolidayNotScotland;
            AugustBankHolidayScotland = second.AugustBankHolidayScotland ?? AugustBankHolidayScotland;
            DisplacementHolidays = second.DisplacementHolidays ?? DisplacementHolidays;
            ChristmasDayHoliday = second.ChristmasDayHoliday ?? ChristmasDayHoliday;
            BoxingDayHoliday = second.BoxingDayHoliday ?? BoxingDayHoliday;
            NewYearsDayHoliday = second.NewYearsDayHoliday ?? NewYearsDayHoliday;
            StAndrewsDay = second.StAndrewsDay ?? StAndrewsDay;
            StAndrewsDayHoliday = second.StAndrewsDayHoliday ?? StAndrewsDayHoliday;
            Jan2ndScotlandHoliday = second.Jan2ndScotlandHoliday ?? Jan2ndScotlandHoliday;
            EarlyRunOff = second.EarlyRunOff ?? EarlyRunOff;
            ChristmasEve = second.ChristmasEve ?? ChristmasEve;
            NewYearsEve = second.NewYearsEve ?? NewYearsEve;
        }
        [System.Runtime.Serialization.OnSerializing]
        void OnSerializing(System.Runtime.Serialization.StreamingContext sc)
        {
            WorkingDays = (WorkingDays != null) && WorkingDays.Any() ? WorkingDays : null;
            Holidays = (Holidays != null) && Holidays.Any() ? Holidays : null;
            DateRanges = (DateRanges != null) && DateRanges.Any() ? DateRanges : null;
        }
    }

    [GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.transxchange.org.uk/", AnonymousType = true)]
    [XmlRootAttribute(Namespace = "http://www.transxchange.org.uk/", IsNullable = false)]
    public class OtherPublicHoliday
    {
        public string Description
        {
            get;
            set;
        }

        public string Date
        {
            get;
            set;
        }
    }
}
