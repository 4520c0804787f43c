using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Privora.IO.Contract.Model.TXC_PTI
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "TransXChange", Namespace = "http://www.transxchange.org.uk/", IsNullable = false)]
    public class TransXChangePTI : TransXChangeBase
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("RouteSection",typeof(RouteSectionPTI))]
        public System.Collections.Generic.List<RouteSectionPTI> RouteSections { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Route", typeof(RoutePTI))]
        public System.Collections.Generic.List<RoutePTI> Routes { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("JourneyPatternSection", typeof(JourneyPatternSection))]
        public System.Collections.Generic.List<JourneyPatternSection> JourneyPatternSections { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute()]
        public OperatorPTI Operators { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Service",typeof(ServicePTI), IsNullable=false)]
        public System.Collections.Generic.List<ServicePTI> Services { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("VehicleJourney", typeof(VehicleJourney), IsNullable = true)]
        public System.Collections.Generic.List<VehicleJourney> VehicleJourneys { get; set; }

        [System.Runtime.Serialization.OnSerializing]
        private void OnSerializing(System.Runtime.Serialization.StreamingContext sc)
        {
            ServicedOrganisations = ServicedOrganisations != null && ServicedOrganisations.Any() ? ServicedOrganisations : null;
            RouteSections = RouteSections != null && RouteSections.Any() ? RouteSections : null;
            Routes = Routes != null && Routes.Any() ? Routes : null;
            JourneyPatternSections = JourneyPatternSections != null && JourneyPatternSections.Any() ? JourneyPatternSections : null;
            Services = Services != null && Services.Any() ? Services : null;
            VehicleJourneys = VehicleJourneys != null && VehicleJourneys.Any() ? VehicleJourneys : null;
        }

        public List<InconsistencyBetweenWeekdaysAndDaysofWorking> FindInconsistencyBetweenWeekdaysAndDaysofWorking()
        {
            var issues = new List<InconsistencyBetweenWeekdaysAndDaysofWorking>();

            var firstService = Services.First();
            var startDt = DateTime.Parse(firstService.OperatingPeriods.First().StartDate);
            var endDt = DateTime.Parse(firstService.OperatingPeriods.First().EndDate);
            if((endDt-startDt).TotalDays > 7)
            {
                return issues; 
            }

            foreach (var vj in VehicleJourneys)
            {
                var mon = false;
                var tue = false;
                var wed = false;
                var thu = false;
                var fri = false;
                var sat = false;
                var sun = false;

                var vjRunMon = false;
                var vjRunTue = false;
                var vjRunWed = false;
                var vjRunThu = false;
                var vjRunFri = false;
                var vjRunSat = false;
                var vjRunSun = false;

                for (var d = startDt; d.Date <= endDt; d = d.AddDays(1))
                {
                    if (d.DayOfWeek == DayOfWeek.Monday)
                        mon = true;
                    if (d.DayOfWeek == DayOfWeek.Tuesday)
                        tue = true;
                    if (d.DayOfWeek == DayOfWeek.Wednesday)
                        wed = true;
                    if (d.DayOfWeek == DayOfWeek.Thursday)
                        thu = true;
                    if (d.DayOfWeek == DayOfWeek.Friday)
                        fri = true;
                    if (d.DayOfWeek == DayOfWeek.Saturday)
                        sat = true;
                    if (d.DayOfWeek == DayOfWeek.Sunday)
                        sun = true;
                }

                ReadVjWeekDays(vj, ref vjRunMon, ref vjRunTue, ref vjRunWed, ref vjRunThu, ref vjRunFri, ref vjRunSat, ref vjRunSun);

                if (mon != vjRunMon || tue != vjRunTue || wed != vjRunWed || thu != vjRunThu || fri != vjRunFri || sat != vjRunSat || sun != vjRunSun)
                {
                    issues.Add(new InconsistencyBetweenWeekdaysAndDaysofWorking
                    {
                        Operator = firstService.RegisteredOperatorRef,
                        Id = vj.PrivateCode,
                        Start = startDt,
                        End = endDt
                    });
                }
            }

            return issues;
        }

        public HashSet<string> FindStops()
        {
            var stopIDs = new List<string>();
            stopIDs.AddRange(this.JourneyPatternSections
                .Select(j => j.JourneyPatternTimingLinks)
                .SelectMany(jptLinks => jptLinks, (jptLinks, jptLink) => new { jptLinks, jptLink })
                .SelectMany(a => a.jptLink.Froms, (a, from) => from.StopPointRef));
            stopIDs.AddRange(this.JourneyPatternSections
                .Select(j => j.JourneyPatternTimingLinks)
                .SelectMany(jptLinks => jptLinks, (jptLinks, jptLink) => new { jptLinks, jptLink })
                .SelectMany(a => a.jptLink.Froms, (a, from) => from.StopPointRef));
            stopIDs.AddRange(this.RouteSections
                .Select(j => j.RouteLinks)
                .SelectMany(jptLinks => jptLinks, (jptLinks, jptLink) => new { jptLinks, jptLink })
                .SelectMany(a => a.jptLink.Tos, (a, to) => to.StopPointRef));
            stopIDs.AddRange(this.RouteSections
                .Select(j => j.RouteLinks)
                .SelectMany(jptLinks => jptLinks, (jptLinks, jptLink) => new { jptLinks, jptLink })
                .SelectMany(a => a.jptLink.Froms, (a, from) => from.StopPointRef));

            return new HashSet<string>(stopIDs.Distinct().ToList());
        }

        public IEnumerable<string> MissedNaptan(HashSet<string> stops)
        {
            return FindStops().ToList().Where(s => !stops.Contains(s));
        }
    }
}
