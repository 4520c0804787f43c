using PointMap;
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
    public class TransXChange : TransXChangeBase
    {
        private Dictionary<string, RouteSection> _routeSectionDictionary;
        private Dictionary<string, Route> _routesDictionary;
        private Dictionary<string, JourneyPatternSection> _journeyPatternSectionsDictionary;
        private Dictionary<string, Service> _servicesDictionary;

        [XmlArrayItem("RouteSection", typeof (RouteSection), IsNullable = false)]
        public List<RouteSection> RouteSections { get; set; }

        [XmlArrayItem("Route", typeof(Route), IsNullable = false)]
        public List<Route> Routes { get; set; }

        [XmlArrayItem("JourneyPatternSection", typeof (JourneyPatternSection), IsNullable = false)]
        public List<JourneyPatternSection> JourneyPatternSections { get; set; }

        [XmlElement]
        public Operator Operators { get; set; }

        [XmlArrayItem("Service", typeof (Service), IsNullable = false)]
        public List<Service> Services { get; set; }

        [XmlArrayItem("VehicleJourney", typeof (VehicleJourney), IsNullable = false)]
        public List<VehicleJourney> VehicleJourneys { get; set; }

        [XmlAttribute(AttributeName = "schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string SchemaLocation =  "http://www.transxchange.org.uk/ http://www.transxchange.org.uk/schema/2.1/TransXChange_general.xsd";

        [XmlIgnore]
        public Dictionary<string, RouteSection> RouteSectionDictionary { get {
            return _routeSectionDictionary ?? (_routeSectionDictionary = RouteSections.DistinctBy(r => r.Id).ToDictionary(j => j.Id, j => j));
        } }

        [XmlIgnore]
        public Dictionary<string, Route> RoutesDictionary
        {
            get
            {
                return _routesDictionary ?? (_routesDictionary = Routes.DistinctBy(r => r.Id).ToDictionary(j => j.Id, j => j));
            }
        }

        [XmlIgnore]
        public Dictionary<string, JourneyPatternSection> JourneyPatternSectionsDictionary
        {
            get
            {
                return _journeyPatternSectionsDictionary ?? (_journeyPatternSectionsDictionary = JourneyPatternSections.DistinctBy(j => j.Id).ToDictionary(j => j.Id, j => j));
            }
        }

        [XmlIgnore]
        public Dictionary<string, Service> ServicesDictionary
        {
            get
            {
                return _servicesDictionary ?? (_servicesDictionary = Services.DistinctBy(s => s.ServiceCode).ToDictionary(j => j.ServiceCode, j => j));
            }
        }

        [XmlIgnore]
        public Organisation Organisation { get; set; }

        public List<InconsistencyBetweenWeekdaysAndDaysofWorking> FindInconsistencyBetweenWeekdaysAndDaysofWorking()
        {
            var errors = new List<InconsistencyBetweenWeekdaysAndDaysofWorking>();
            var service = Services.First();
            var start = System.DateTime.Parse(service.OperatingPeriods.First().StartDate);
            var end = System.DateTime.Parse(service.OperatingPeriods.First().EndDate);

            if ((end - start).TotalDays > 7)
                return errors;

            foreach (var vj in VehicleJourneys)
            {
                bool vjMo = false, vjTu = false, vjWe = false, vjTh = false, vjFr = false, vjSa = false, vjSu = false;

                bool ptMo = false, ptTu = false, ptWe = false, ptTh = false, ptFr = false, ptSa = false, ptSu = false;

                for (var date = start; date.Date <= end; date = date.AddDays(1))
                {
                    if (date.DayOfWeek == System.DayOfWeek.Monday)
                        vjMo = true;
                    if (date.DayOfWeek == System.DayOfWeek.Tuesday)
                        vjTu = true;
                    if (date.DayOfWeek == System.DayOfWeek.Wednesday)
                        vjWe = true;
                    if (date.DayOfWeek == System.DayOfWeek.Thursday)
                        vjTh = true;
                    if (date.DayOfWeek == System.DayOfWeek.Friday)
                        vjFr = true;
                    if (date.DayOfWeek == System.DayOfWeek.Saturday)
                        vjSa = true;
                    if (date.DayOfWeek == System.DayOfWeek.Sunday)
                        vjSu = true;
                }

                ReadVjWeekDays(vj, ref ptMo, ref ptTu, ref ptWe, ref ptTh, ref ptFr, ref ptSa, ref ptSu);

                if (vjMo != ptMo || vjTu != ptTu || vjWe != ptWe || vjTh != ptTh || vjFr != ptFr || vjSa != ptSa || vjSu != ptSu)
                {
                    errors.Add( new InconsistencyBetweenWeekdaysAndDaysofWorking()
                    {
                        Operator = service.RegisteredOperatorRef,
                        Id = vj.PrivateCode,
                        Start = start,
                        End = end
                    });
                }
            }

            return errors;
        }

        public HashSet<string> FindStops()
        {
            List<string> allStops = new List<string>();

            allStops.AddRange(JourneyPatternSections.Select(j => j.JourneyPatternTimingLinks).SelectMany(jptLinks => jptLinks, (jptLinks, jptLink) => new { jptLinks, jptLink }).SelectMany(a => a.jptLink.Froms, (a, from) => from.StopPointRef));

            allStops.AddRange(JourneyPatternSections.Select(j => j.JourneyPatternTimingLinks).SelectMany(jptLinks => jptLinks, (jptLinks, jptLink) => new { jptLinks, jptLink }).SelectMany(a => a.jptLink.Froms, (a, from) => from.StopPointRef));

            allStops.AddRange(RouteSections.Select(j => j.RouteLinks).SelectMany(jptLinks => jptLinks, (jptLinks, jptLink) => new { jptLinks, jptLink }).SelectMany(a => a.jptLink.Tos, (a, to) => to.StopPointRef));

            allStops.AddRange(RouteSections.Select(j => j.RouteLinks).SelectMany(jptLinks => jptLinks, (jptLinks, jptLink) => new { jptLinks, jptLink }).SelectMany(a => a.jptLink.Froms, (a, from) => from.StopPointRef));

            return new HashSet<string>(allStops.Distinct().ToList());
        }

        public IEnumerable<string> MissedNaptan(HashSet<string> stops) => FindStops().Where(s => !stops.Contains(s));
    }
}
