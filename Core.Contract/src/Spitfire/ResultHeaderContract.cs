using System;
using System.Collections.Generic;
using GARLELIO.Services.Data.Entities;

namespace Core.Contract.Spitfire
{
    /// <summary>
    /// A calculation job as the screens list it, with the names of its origin and destination sets
    /// and the number of its results.
    /// </summary>
    public class ResultHeaderContract
    {
        public int ResultHeaderId { get; set; }

        public string Name { get; set; }

        public string OriginHeaderName { get; set; }

        public string DestinationHeaderName { get; set; }

        public int NumberOfItems { get; set; }

        public string WorkingPeriodWeekDay { get; set; }

        public DateTime WorkingPeriodArrivalTime { get; set; }

        public DateTime WorkingPeriodDepartureTime { get; set; }

        public double WalkSpeedWhenNotOnNetwork { get; set; }

        public double WalkVarianceWhenNotOnNetwork { get; set; }

        public ICollection<Result> Results { get; set; }
    }

    /// <summary>
    /// A PTAL comparison job; the catchments and reliabilities are per vehicle type.
    /// </summary>
    public class PTALResultHeaderContract : ResultHeaderContract
    {
        public int PTALResultHeaderId { get; set; }

        public string JobName { get; set; }

        public int GridSize { get; set; }

        public Dictionary<string, double> VehicleDistanceCatchment { get; set; } = new Dictionary<string, double>();

        public Dictionary<string, double> VehicleTimeReliability { get; set; } = new Dictionary<string, double>();
    }
}
