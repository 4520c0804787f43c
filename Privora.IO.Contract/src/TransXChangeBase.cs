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

            vjMo = weekDays.Monday != null || weekDays.MondayToFriday != null
                    || weekDays.MondayToSaturday != null || weekDays.MondayToSunday != null;
            vjTu = weekDays.Tuesday != null || weekDays.MondayToFriday != null
                   || weekDays.MondayToSaturday != null || weekDays.MondayToSunday != null;
            vjWe = weekDays.Wednesday != null || weekDays.MondayToFriday != null
                   || weekDays.MondayToSaturday != null || weekDays.MondayToSunday != null;
            vjTh = weekDays.Thursday != null || weekDays.MondayToFriday != null
                   || weekDays.MondayToSaturday != null || weekDays.MondayToSunday != null;
            vjFr = weekDays.Friday != null || weekDays.MondayToFriday != null
                   || weekDays.MondayToSaturday != null || weekDays.MondayToSunday != null;
            vjSa = weekDays.Saturday != null || weekDays.MondayToSaturday != null
                   || weekDays.MondayToSunday != null || weekDays.Weekend != null;
            vjSu = weekDays.Sunday != null || weekDays.MondayToSunday != null
                   || weekDays.Weekend != null;
        }
    }
}
