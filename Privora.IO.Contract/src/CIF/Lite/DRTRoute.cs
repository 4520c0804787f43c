/*
 * Serializable demand-responsive route describing pickup and drop-off areas, operating days and
 * time window, vehicle limits, speeds and per-road speed entries. StopId is nullable, so a route
 * need not reference a stop.
 */
using System;
using System.Collections.Generic;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class DRTRoute : BaseRoute
    {
        public string PickupAreaLocationString { get; set; }

        public string DropOffPointLocationString { get; set; }

        public int? StopId { get; set; }

        public bool Monday { get; set; }

        public bool Tuesday { get; set; }

        public bool Wednesday { get; set; }

        public bool Thursday { get; set; }

        public bool Friday { get; set; }

        public bool Saturday { get; set; }

        public bool Sunday { get; set; }

        public int TimeOfOperationTo { get; set; }

        public int TimeOfOperationFrom { get; set; }

        public int VehicleType { get; set; }

        public int VehicleCapacity { get; set; }

        public int NumberOfPickUps { get; set; }

        public double MaximumSpeed { get; set; }

        public double WaitTime { get; set; }

        public DRTRouteTreatAllStatus TreatAllPickupAreaStatus { get; set; }

        public double ProportionateSpeed { get; set; }

        public List<RoadSpeed> RoadSpeeds { get; set; }

        /// <summary>
        /// RoadSpeeds starts as an empty list so callers can add entries without a null check.
        /// </summary>
        public DRTRoute()
        {
            RoadSpeeds = new List<RoadSpeed>();
        }
    }
}
