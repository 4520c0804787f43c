using System;
using System.Collections.Generic;

namespace GARLELIO.Services.Data.Entities
{
    /// <summary>
    /// A calculation job: its parameters as the job was run, its status and its origin and
    /// destination sets. ResultHeaderId1 names the parent job of a child job, 0 for a job of its own.
    /// </summary>
    public class ResultHeader
    {
        /// <summary>
        /// The key follows the code-first convention, as ResultHeaderId1 does not.
        /// </summary>
        public int ResultHeaderId { get; set; }

        public int ResultHeaderId1 { get; set; }

        public string Name { get; set; }

        public int Status { get; set; }

        public DateTime CreatedOn { get; set; }

        /// <summary>
        /// The network, origin set and destination set are all nullable, so a job row may reference
        /// none of them.
        /// </summary>
        public int? PTNetworkId { get; set; }

        public int? RoadNetworkId { get; set; }

        public int? OriginHeaderId { get; set; }

        public int? DestinationHeaderId { get; set; }

        public string AccessibilityType { get; set; }

        public string CalculationType { get; set; }

        public string CalculationMode { get; set; }

        public string Direction { get; set; }

        public double? MinValidValue { get; set; }

        public double? MaxValidValue { get; set; }

        public double? IgnoreValue { get; set; }

        public string SelectedPTVehicleTypes { get; set; }

        public string SelectedDRTServices { get; set; }

        public string WorkingPeriodWeekDay { get; set; }

        public DateTime WorkingPeriodArrivalTime { get; set; }

        public DateTime WorkingPeriodDepartureTime { get; set; }

        public int? MaximumWaitTime { get; set; }

        /// <summary>
        /// Each Has, Apply or Is flag and the value after it are separate nullable columns, so
        /// either may be null without the other.
        /// </summary>
        public bool? HasStopFrequency { get; set; }

        public int? StopFrequencyPerHour { get; set; }

        public bool? HasTimeCatchment { get; set; }

        public double? TimeCatchment { get; set; }

        public bool? HasDistanceCatchment { get; set; }

        public double? DistanceCatchment { get; set; }

        /// <summary>
        /// The walk speed and variance are the only non-nullable doubles of the job, so they are
        /// always stored.
        /// </summary>
        public double WalkSpeedWhenNotOnNetwork { get; set; }

        public double WalkVarianceWhenNotOnNetwork { get; set; }

        public double? MaxODCrowFliesDistance { get; set; }

        public bool? ReturnAccessibleResultOnly { get; set; }

        public bool? IsNumberOfDestinationPerOriginLimited { get; set; }

        public int? MaxNumberOfDestinationPerOrigin { get; set; }

        public double? MaxExternalConnectionDistance { get; set; }

        public string SpeedColumn { get; set; }

        public double? MaxInternalConnectionDistance { get; set; }

        public double? InterchangePenalty { get; set; }

        public double? StopHoppingPenalty { get; set; }

        public bool? HasStopClustering { get; set; }

        public double? StopClusteringAccuracy { get; set; }

        public double? MaxConnectionDistanceToFirstStopInPTRoadWhenWeAreInRoad { get; set; }

        public bool? ApplyMaxNumberOfFirstStops { get; set; }

        public int? MaxNumberOfFirstStops { get; set; }

        public bool? ApplyMaxNumberOfInterchanges { get; set; }

        public int? MaxNumberOfInterchanges { get; set; }

        public bool? UseRoadNetworkForInternalInterchange { get; set; }

        public bool? ApplyExtentToRoadNetwork { get; set; }

        public double? ExtentBufferForRoadNetwork { get; set; }

        public bool? NormalizeRoads { get; set; }

        public bool? IsODMatching { get; set; }

        public bool? EnhancedOutput { get; set; }

        /// <summary>
        /// Virtual, so the values load lazily; joined by Result.ResultHeaderId.
        /// </summary>
        public virtual ICollection<Result> Results { get; set; }
    }

    /// <summary>
    /// One origin-destination value of a job.
    /// </summary>
    public class Result
    {
        public int ResultId { get; set; }

        public int ResultHeaderId { get; set; }

        public int OriginId { get; set; }

        public int DestinationId { get; set; }

        /// <summary>
        /// Nullable, so an origin-destination pair can be stored without a value.
        /// </summary>
        public double? Value { get; set; }
    }

    /// <summary>
    /// A PTAL comparison of a base and a future job.
    /// </summary>
    public class PTALResultHeader
    {
        public int PTALResultHeaderId { get; set; }

        /// <summary>
        /// Either job may be null.
        /// </summary>
        public int? BaseResultHeaderId { get; set; }

        public int? FutureResultHeaderId { get; set; }

        public int GridSize { get; set; }

        public string WorkingPeriodWeekDay { get; set; }

        public DateTime WorkingPeriodArrivalTime { get; set; }

        public DateTime WorkingPeriodDepartureTime { get; set; }

        public double WalkSpeedWhenNotOnNetwork { get; set; }

        public double WalkVarianceWhenNotOnNetwork { get; set; }
    }

    /// <summary>
    /// One value of a PTAL comparison, joined to its header by PTALResultHeaderId.
    /// </summary>
    public class PTALResult
    {
        public int PTALResultId { get; set; }

        public int PTALResultHeaderId { get; set; }

        public double? Value { get; set; }
    }

    /// <summary>
    /// A named origin set, referenced by ResultHeader.OriginHeaderId.
    /// </summary>
    public class OriginHeader
    {
        public int OriginHeaderId { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// A named destination set, referenced by ResultHeader.DestinationHeaderId.
    /// </summary>
    public class DestinationHeader
    {
        public int DestinationHeaderId { get; set; }

        public string Name { get; set; }
    }
}
