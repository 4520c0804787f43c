/*
 * Turns one nested stop accessibility record into a flat set of string columns and adds the
 * operating days as "1"/"0" flags. The parameterless constructor leaves every property null. The
 * converting constructor copies the top-level values directly. It reads the mobility, sensory and
 * assistance groups through null-conditional access, so a missing group gives null columns instead
 * of an exception. Neither constructor sets Id, so the caller must assign it.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class StopAccessibility
    {
        public string Id { get; set; }

        public string MobilityImpairedAccess { get; set; }

        public string ServicesAtStopAreNormallyAccessible { get; set; }

        public string Note { get; set; }

        public string WheelchairAccess { get; set; }

        public string StepFreeAccess { get; set; }

        public string EscalatorFreeAccess { get; set; }

        public string LiftFreeAccess { get; set; }

        public string AudibleSignalsAvailable { get; set; }

        public string VisualSignsAvailable { get; set; }

        public string AssistanceAvailability { get; set; }

        public string Monday { get; set; }

        public string Tuesday { get; set; }

        public string Wednesday { get; set; }

        public string Thursday { get; set; }

        public string Friday { get; set; }

        public string Saturday { get; set; }

        public string Sunday { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public string DayOffset { get; set; }

        public string OperatorRef { get; set; }

        public string InfoUrl { get; set; }

        public StopAccessibility()
        {
            
        }

        /// <summary>
        /// stopAccessibility itself must not be null, because its top-level properties are read
        /// without a null check. Only the nested groups are guarded.
        /// </summary>
        public StopAccessibility(Contract.StopAccessibility stopAccessibility, DaysOfWeek operatingDays)
        {
            MobilityImpairedAccess = stopAccessibility.MobilityImpairedAccess;
            ServicesAtStopAreNormallyAccessible =
                stopAccessibility.ServicesAtStopAreNormallyAccessible;
            Note = stopAccessibility.Note;
            // The four mobility columns share one source. If MobilityLimitation is null, all four
            // stay null together, and the same holds for the two sensory columns below.
            WheelchairAccess = stopAccessibility.MobilityLimitation?.WheelchairAccess;
            StepFreeAccess = stopAccessibility.MobilityLimitation?.StepFreeAccess;
            EscalatorFreeAccess = stopAccessibility.MobilityLimitation?.EscalatorFreeAccess;
            LiftFreeAccess = stopAccessibility.MobilityLimitation?.LiftFreeAccess;
            AudibleSignalsAvailable = stopAccessibility.SensoryLimitation?.AudibleSignalsAvailable;
            VisualSignsAvailable = stopAccessibility.SensoryLimitation?.VisualSignsAvailable;
            // AssistanceAvailability, OperatorRef and InfoUrl all come from Assistance. A record
            // with no Assistance leaves these three null, and the three timeband columns set later
            // are null as well.
            AssistanceAvailability = stopAccessibility.Assistance?.AssistanceAvailability;
            OperatorRef = stopAccessibility.Assistance?.OperatorRef;
            InfoUrl = stopAccessibility.Assistance?.InfoUrl;
            // Each weekday becomes "1" when its bit is set in operatingDays, and "0" otherwise.
            // For example, DaysOfWeek.Weekend (value 65) gives "1" for Saturday and Sunday and "0"
            // for the other five days. DaysOfWeek.None gives "0" for all seven days.
            Monday = operatingDays.HasFlag(DaysOfWeek.Monday) ? "1" : "0";
            Tuesday = operatingDays.HasFlag(DaysOfWeek.Tuesday) ? "1" : "0";
            Wednesday = operatingDays.HasFlag(DaysOfWeek.Wednesday) ? "1" : "0";
            Thursday = operatingDays.HasFlag(DaysOfWeek.Thursday) ? "1" : "0";
            Friday = operatingDays.HasFlag(DaysOfWeek.Friday) ? "1" : "0";
            Saturday = operatingDays.HasFlag(DaysOfWeek.Saturday) ? "1" : "0";
            Sunday = operatingDays.HasFlag(DaysOfWeek.Sunday) ? "1" : "0";
            // StartTime, EndTime and DayOffset come from the same timeband. A null Assistance,
            // AssistanceTimes or Timeband leaves all three null.
            StartTime = stopAccessibility.Assistance?.AssistanceTimes?.Timeband?.StartTime;
            EndTime = stopAccessibility.Assistance?.AssistanceTimes?.Timeband?.EndTime;
            DayOffset = stopAccessibility.Assistance?.AssistanceTimes?.Timeband?.DayOffset;
        }
    }
}
