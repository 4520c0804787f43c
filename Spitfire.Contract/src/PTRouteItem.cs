/*
 * One stop-level step of a public transport route, with stop, timing, distance, mode and service
 * details. Properties tagged CSVIgnore carry working data such as walk and wait time, breakdown
 * and trip header.
 */
namespace Spitfire.Contract
{
    using PointMap.Extensions;
    using System;

    [Serializable]
    public class PTRouteItem : RouteItem
    {
        public string StopId { get; set; }

        public string StopName { get; set; }

        public double Cumulativetime { get; set; }

        public double InterStopTime { get; set; }

        public double Distance { get; set; }

        [CSVIgnore]
        public double WalkTime { get; set; }

        [CSVIgnore]
        public double WaitTime { get; set; }

        [CSVIgnore]
        public JourneyBreakDown JourneyBreakDown { get; set; }

        public JourneyType JourneyType { get; set; }

        public double StopArrivalTime { get; set; }

        public double StopDepartureTime { get; set; }

        public double NextStopArrivalTime { get; set; }

        [CSVIgnore]
        public int NextStopId { get; set; }

        [CSVIgnore]
        public int TripHeaderId { get; set; }

        [CSVIgnore]
        public string TripHeader { get; set; }

        public string ServiceNumber { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Example: a walk step at stop S1 named Stop with cumulative time 4.5 prints
        /// "Walk-S1-Stop-4.5".
        /// </summary>
        public override string ToString()
        {
            return $"{JourneyType}-{StopId}-{StopName}-{Cumulativetime}";
        }
    }
}
