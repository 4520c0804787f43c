using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Privora.IO.Contract
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    [XmlRoot(Namespace = "http://www.transxchange.org.uk/", IsNullable = false)]
    public class TransXChangeBase
    {
        [XmlAttribute("xmlns")]
        public string xsixmlns = "http://www.transxchange.org.uk";

        [XmlArrayItem("ServicedOrganisation", typeof (ServicedOrganisation))]
        public List<ServicedOrganisation> ServicedOrganisations { get; set; }

        [XmlArrayItem("ServiceCalendar", typeof(ServiceCalendar))]
        public List<ServiceCalendar> ServiceCalendars { get; set; }

        [XmlElement]
        public StopPoint StopPoints { get; set; }

        [XmlAttribute]
        public string CreationDateTime { get; set; }
        [XmlAttribute]
        public string ModificationDateTime { get; set; }
        [XmlAttribute]
        public string Modification { get; set; }
        [XmlAttribute]
        public string RevisionNumber { get; set; }
        [XmlAttribute]
        public string FileName { get; set; }
        [XmlAttribute]
        public string SchemaVersion { get; set; }
        [XmlAttribute]
        public string RegistrationDocument { get; set; }

        protected void ReadVjWeekDays(VehicleJourney journey, ref bool vjMo, ref bool vjTu, ref bool vjWe, ref bool vjTh, ref bool vjFr, ref bool vjSa, ref bool vjSu)
        {
            if (journey.OperatingProfiles == null || !journey.OperatingProfiles.Any()) return;
            if (journey.OperatingProfiles.First().RegularDayTypes == null ||
                !journey.OperatingProfiles.First().RegularDayTypes.Any())
                return;
            if (journey.OperatingProfiles.First().RegularDayTypes.First().DaysOfWeek == null ||
                !journey.OperatingProfiles.First().RegularDayTypes.First().DaysOfWeek.Any())
                return;

            var weekDays = journey.OperatingProfiles.First().RegularDayTypes.First().DaysOfWeek.First();

            vjMo = string.IsNullOrEmpty(weekDays.Monday) || string.IsNullOrEmpty(weekDays.MondayToFriday)
                    || string.IsNullOrEmpty(weekDays.MondayToSaturday) || string.IsNullOrEmpty(weekDays.MondayToSunday);
            vjTu = string.IsNullOrEmpty(weekDays.Tuesday) || string.IsNullOrEmpty(weekDays.MondayToFriday)
                   || string.IsNullOrEmpty(weekDays.MondayToSaturday) || string.IsNullOrEmpty(weekDays.MondayToSunday);
            vjWe = string.IsNullOrEmpty(weekDays.Wednesday) || string.IsNullOrEmpty(weekDays.MondayToFriday)
                   || string.IsNullOrEmpty(weekDays.MondayToSaturday) || string.IsNullOrEmpty(weekDays.MondayToSunday);
            vjTh = string.IsNullOrEmpty(weekDays.Thursday) || string.IsNullOrEmpty(weekDays.MondayToFriday)
                   || string.IsNullOrEmpty(weekDays.MondayToSaturday) || string.IsNullOrEmpty(weekDays.MondayToSunday);
            vjFr = string.IsNullOrEmpty(weekDays.Friday) || string.IsNullOrEmpty(weekDays.MondayToFriday)
                   || string.IsNullOrEmpty(weekDays.MondayToSaturday) || string.IsNullOrEmpty(weekDays.MondayToSunday);
            vjSa = string.IsNullOrEmpty(weekDays.Saturday) || string.IsNullOrEmpty(weekDays.MondayToSaturday)
                   || string.IsNullOrEmpty(weekDays.Weekend);
            vjSu = string.IsNullOrEmpty(weekDays.Sunday) || string.IsNullOrEmpty(weekDays.MondayToSunday)
                   || string.IsNullOrEmpty(weekDays.Weekend);
        }
    }
}
