using Privora.IO.Contract.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Privora.IO.Contract
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OperatingProfile : Privora.IO.Contract.IMergeable<Privora.IO.Contract.OperatingProfile>
    {

        [System.NonSerialized]
        private System.Collections.Generic.List<Privora.IO.Contract.WeekDays> _daysOfWeek;

        [System.NonSerialized]
        private System.Collections.Generic.List<Privora.IO.Contract.OperatingDays> _daysOfOperations;

        [System.NonSerialized]
        private System.Collections.Generic.List<Privora.IO.Contract.OperatingDays> _daysOfNonOperation;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("RegularDayType")]
        public System.Collections.Generic.List<Privora.IO.Contract.RegularDayType> RegularDayTypes
        {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ServicedOrganisationDayType")]
        public Privora.IO.Contract.ServicedOrganisationDayType ServicedOrganisationDayType
        {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SpecialDaysOperation")]
        public System.Collections.Generic.List<Privora.IO.Contract.SpecialDayOperation> SpecialDaysOperations
        {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("BankHolidayOperation")]
        public System.Collections.Generic.List<Privora.IO.Contract.SpecialDayOperation> BankHolidayOperations
        {
            get;
            set;
        }

        public List<WeekDays> DaysOfWeek
        {
            get => _daysOfWeek;
            set
            {
                if (_daysOfWeek != null && value == _daysOfWeek)
                    return;
                _daysOfWeek = value;
            }
        }

        public List<OperatingDays> DaysOfOperations
        {
            get => _daysOfOperations;
            set
            {
                if (_daysOfOperations != null && value == _daysOfOperations)
                    return;
                _daysOfOperations = value;
            }
        }

        public List<OperatingDays> DaysOfNonOperation
        {
            get => _daysOfNonOperation;
            set
            {
                if (_daysOfNonOperation != null && value == _daysOfNonOperation)
                    return;
                _daysOfNonOperation = value;
            }
        }

        public OperatingProfile()
        {
            RegularDayTypes = new List<RegularDayType>();
            SpecialDaysOperations = new List<SpecialDayOperation>();
            BankHolidayOperations = new List<SpecialDayOperation>();
            DaysOfWeek = new List<WeekDays>();
            DaysOfOperations = new List<OperatingDays>();
            DaysOfNonOperation = new List<OperatingDays>();
        }

        public void Merge(OperatingProfile second)
        {
            if (second.RegularDayTypes != null && !RegularDayTypes.Any())
                RegularDayTypes.AddRange(second.RegularDayTypes);
            if (second.SpecialDaysOperations != null)
            {
                if (!SpecialDaysOperations.Any())
                {
                    SpecialDaysOperations.AddRange(second.SpecialDaysOperations);
                }
                else
                {
                    foreach (SpecialDayOperation specialDayOperation in second.SpecialDaysOperations)
                        SpecialDaysOperations.First().Merge(specialDayOperation);
                }
            }
            if (second.BankHolidayOperations != null)
            {
                if (!BankHolidayOperations.Any())
                {
                    BankHolidayOperations.AddRange(second.BankHolidayOperations);
                }
                else
                {
                    foreach (SpecialDayOperation bankHolidayOperation in second.BankHolidayOperations)
                        BankHolidayOperations.First().Merge(bankHolidayOperation);
                    if (BankHolidayOperations.First().DaysOfOperations != null && BankHolidayOperations.First().DaysOfOperations.Any() && (BankHolidayOperations.First().DaysOfOperations.First().BoxingDay == null && BankHolidayOperations.First().DaysOfOperations.First().ChristmasDay == null && (BankHolidayOperations.First().DaysOfOperations.First().EasterMonday == null && BankHolidayOperations.First().DaysOfOperations.First().HolidayMondays == null) && (BankHolidayOperations.First().DaysOfOperations.First().LateSummerBankHolidayNotScotland == null && BankHolidayOperations.First().DaysOfOperations.First().GoodFriday == null && (BankHolidayOperations.First().DaysOfOperations.First().AllBankHolidays == null && BankHolidayOperations.First().DaysOfOperations.First().LateSummerHolidayNotScotland == null) && (BankHolidayOperations.First().DaysOfOperations.First().MayDay == null && BankHolidayOperations.First().DaysOfOperations.First().NewYearsDayHoliday == null && BankHolidayOperations.First().DaysOfOperations.First().NewYearsDay == null)) && BankHolidayOperations.First().DaysOfOperations.First().SpringBank == null))
                        BankHolidayOperations.First().DaysOfOperations = (List<OperatingDays>)null;
                    if (BankHolidayOperations.First().DaysOfNonOperations != null && BankHolidayOperations.First().DaysOfNonOperations.Any() && (BankHolidayOperations.First().DaysOfNonOperations.First().BoxingDay == null && BankHolidayOperations.First().DaysOfNonOperations.First().ChristmasDay == null && (BankHolidayOperations.First().DaysOfNonOperations.First().EasterMonday == null && BankHolidayOperations.First().DaysOfNonOperations.First().HolidayMondays == null) && (BankHolidayOperations.First().DaysOfNonOperations.First().LateSummerBankHolidayNotScotland == null && BankHolidayOperations.First().DaysOfNonOperations.First().GoodFriday == null && (BankHolidayOperations.First().DaysOfNonOperations.First().AllBankHolidays == null && BankHolidayOperations.First().DaysOfNonOperations.First().LateSummerHolidayNotScotland == null) && (BankHolidayOperations.First().DaysOfNonOperations.First().MayDay == null && BankHolidayOperations.First().DaysOfNonOperations.First().NewYearsDayHoliday == null && BankHolidayOperations.First().DaysOfNonOperations.First().NewYearsDay == null)) && BankHolidayOperations.First().DaysOfNonOperations.First().SpringBank == null))
                        BankHolidayOperations.First().DaysOfNonOperations = (List<OperatingDays>)null;
                }
            }
            if (second.ServicedOrganisationDayType == null)
                return;
            if (ServicedOrganisationDayType == null)
                ServicedOrganisationDayType = second.ServicedOrganisationDayType;
            else
                ServicedOrganisationDayType.Merge(second.ServicedOrganisationDayType);
        }

        public void CleanUp()
        {
            try
            {
                if (RegularDayTypes == null)
                    RegularDayTypes = new List<RegularDayType>();
                if (DaysOfWeek != null && DaysOfWeek.Any())
                {
                    if (!RegularDayTypes.Any())
                        RegularDayTypes.Add(new RegularDayType());
                    RegularDayTypes.First().DaysOfWeek.AddRange(DaysOfWeek);
                }
                if (RegularDayTypes.Count == 0)
                    RegularDayTypes = (List<RegularDayType>)null;
                DaysOfWeek = null;
            }
            catch (Exception ex)
            {
            }
            try
            {
                if (SpecialDaysOperations == null)
                    SpecialDaysOperations = new List<SpecialDayOperation>();
                if (DaysOfOperations != null && DaysOfOperations.Any())
                {
                    if (!SpecialDaysOperations.Any())
                        SpecialDaysOperations.Add(new SpecialDayOperation());
                    SpecialDaysOperations.First().DaysOfOperations.AddRange(DaysOfOperations);
                }
                if (DaysOfNonOperation != null && DaysOfNonOperation.Any())
                {
                    if (!SpecialDaysOperations.Any())
                        SpecialDaysOperations.Add(new SpecialDayOperation());
                    SpecialDaysOperations.First().DaysOfNonOperations.AddRange(DaysOfNonOperation);
                }
                if (SpecialDaysOperations.Count == 0)
                    SpecialDaysOperations = (List<SpecialDayOperation>)null;
                DaysOfOperations = (List<OperatingDays>)null;
                DaysOfNonOperation = (List<OperatingDays>)null;
            }
            catch (Exception ex)
            {
            }
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext sc)
        {
            RegularDayTypes = RegularDayTypes != null && RegularDayTypes.Any() ? RegularDayTypes : (List<RegularDayType>)null;
            SpecialDaysOperations = SpecialDaysOperations != null && SpecialDaysOperations.Any() ? SpecialDaysOperations : (List<SpecialDayOperation>)null;
            BankHolidayOperations = BankHolidayOperations != null && BankHolidayOperations.Any() ? BankHolidayOperations : (List<SpecialDayOperation>)null;
            DaysOfWeek = DaysOfWeek != null && DaysOfWeek.Any() ? DaysOfWeek : (List<WeekDays>)null;
            DaysOfOperations = DaysOfOperations != null && DaysOfOperations.Any() ? DaysOfOperations : (List<OperatingDays>)null;
            DaysOfNonOperation = DaysOfNonOperation != null && DaysOfNonOperation.Any() ? DaysOfNonOperation : (List<OperatingDays>)null;
        }
    }
}
