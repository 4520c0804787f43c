/*
 * Flattens an assistance service from the contract model into a serializable record of strings. It
 * works like the equipment record: descriptive attributes are copied across, the DaysOfWeek flags
 * become seven "1"/"0" columns, and the availability timeband supplies the start, end and day
 * offset.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class AssistanceService
    {
        public AssistanceService() { }

        public string AssistanceServiceType { get; set; }
        public string AssistanceAvailability { get; set; }
        public string AccessibilityTrainedStaff { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Staffing { get; set; }
        public string AccessibilityTools { get; set; }
        public string Languages { get; set; }
        public string EmergencyServices { get; set; }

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

        /// <summary>
        /// assistanceService must be non-null. Day columns follow operatingDays, so for example
        /// Saturday|Sunday yields "1" for those two days and "0" for Monday to Friday.
        /// </summary>
        public AssistanceService(Contract.AssistanceService assistanceService, DaysOfWeek operatingDays)
        {
            AssistanceServiceType = assistanceService.AssistanceServiceType;
            AssistanceAvailability = assistanceService.AssistanceAvailability;
            AccessibilityTrainedStaff = assistanceService.AccessibilityTrainedStaff;
            Name = assistanceService.Name;
            Staffing = assistanceService.Staffing;
            AccessibilityTools = assistanceService.AccessibilityTools;
            Languages = assistanceService.Languages;
            EmergencyServices = assistanceService.EmergencyServices;
            Monday = operatingDays.HasFlag(DaysOfWeek.Monday) ? "1" : "0";
            Tuesday = operatingDays.HasFlag(DaysOfWeek.Tuesday) ? "1" : "0";
            Wednesday = operatingDays.HasFlag(DaysOfWeek.Wednesday) ? "1" : "0";
            Thursday = operatingDays.HasFlag(DaysOfWeek.Thursday) ? "1" : "0";
            Friday = operatingDays.HasFlag(DaysOfWeek.Friday) ? "1" : "0";
            Saturday = operatingDays.HasFlag(DaysOfWeek.Saturday) ? "1" : "0";
            Sunday = operatingDays.HasFlag(DaysOfWeek.Sunday) ? "1" : "0";
            // Timeband fields stay null when Availability or Timeband is absent, because of the
            // null-conditional access, so consumers must tolerate null times.
            StartTime = assistanceService.Availability?.Timeband?.StartTime;
            EndTime = assistanceService.Availability?.Timeband?.EndTime;
            DayOffset = assistanceService.Availability?.Timeband?.DayOffset;

        }
    }
}
