using System;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Contract
{
    /// <summary>
    /// represents a set of Schedule (class VehicleJourney in TransXChange)
    /// </summary>
    [Serializable]
    public class QsVehicleJourney : QSGroup
    {
        public QsVehicleJourney()
        {
            IsRedundant = false;
        }

        public int Id { get; set; }

        public bool IsRedundant { get; set; }

        /// <summary>
        /// the published departure time of the first stop on the journey
        /// </summary>
        public DateTime DepartureTime => (Stops.FirstOrDefault() as QOLine).PublishedDepartureTime;

        /// <summary>
        /// Master Journey Id. two journeys can be considered in one master journey, only one schedule in stop declarations
        /// print on <Journey> in TxC
        /// </summary>
        public string MasterJourneyId { get; set; }

        /// <summary>
        /// Master Journey Id. two journeys can be considered in one master route, only one schedule in stop declarations
        /// print on <Line><LineName> in TxC
        /// </summary>
        public int MasterRouteIdRef { get; set; }

        /// <summary>
        /// Master Journey Id. two journeys can be considered in one master journey pattern, only one schedule in stop declarations
        /// print on <JourneyPattern id=""></JourneyPattern> in TxC
        /// </summary>
        public string JourneyPatternRef { get; set; }

        /// <summary>
        /// returns a list of strings (all cif lines) 
        /// </summary>
        public List<string> ToStringList()
        {
            // The output order is header, optional ZJ, exceptions, notes and then stops.
            List<string> result = new List<string>();
            result.Add(Header.Line);
            if (ZjLine != null)
            {
                result.Add(ZjLine.ToString());
            }

            if (ExceptionLines.Any())
            {
                result.AddRange(ExceptionLines.Select(e => e.Line));
            }

            if (Notes.Any())
            {
                result.AddRange(Notes.Select(n => n.Line));
            }

            result.AddRange(Stops.Select(s => s.Line));
            return result;
        }


        /// <summary>
        /// Returns each timetable stop code that is not in the given set, once only.
        /// </summary>
        public IEnumerable<MissedNaptan> MissedNaptan(HashSet<string> stops)
        {
            IEnumerable<string> stopCodesFromTimetable = Stops.Select(j => j.Location).Distinct().Where(s => !stops.Contains(s));
            return stopCodesFromTimetable.Select(s => new MissedNaptan {NaptanCode = s});
        }


    }
}
