/*
 * Makes a flat copy of one passenger information equipment record, with its availability window
 * and its operating days as "1"/"0" strings. The converting constructor copies the name and the
 * two info texts directly. It reads the timeband through null-conditional access, so equipment
 * without Availability or Timeband gets null times. Neither constructor sets Id, so it stays 0
 * until it is assigned.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class VehiclePassengerInfoEquipment
    {
        public int Id { get; set; }

        public string PassengerInfo { get; set; }

        public string AccessibilityInfo { get; set; }

        public string Name { get; set; }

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

        public VehiclePassengerInfoEquipment()
        {
            
        }

        /// <summary>
        /// The source record must not be null, because its PassengerInfo, AccessibilityInfo and
        /// Name are read directly.
        /// </summary>
        public VehiclePassengerInfoEquipment(Contract.VehiclePassengerInfoEquipment vehiclePassengerInfoEquipment, DaysOfWeek operatingDays)
        {
            PassengerInfo = vehiclePassengerInfoEquipment.PassengerInfo;
            AccessibilityInfo = vehiclePassengerInfoEquipment.AccessibilityInfo;
            Name = vehiclePassengerInfoEquipment.Name;
            // A day is "1" only when its bit is present in operatingDays. For example,
            // MondayToFriday (value 62) gives "1" for Monday to Friday and "0" for Saturday and
            // Sunday.
            Monday = operatingDays.HasFlag(DaysOfWeek.Monday) ? "1" : "0";
            Tuesday = operatingDays.HasFlag(DaysOfWeek.Tuesday) ? "1" : "0";
            Wednesday = operatingDays.HasFlag(DaysOfWeek.Wednesday) ? "1" : "0";
            Thursday = operatingDays.HasFlag(DaysOfWeek.Thursday) ? "1" : "0";
            Friday = operatingDays.HasFlag(DaysOfWeek.Friday) ? "1" : "0";
            Saturday = operatingDays.HasFlag(DaysOfWeek.Saturday) ? "1" : "0";
            Sunday = operatingDays.HasFlag(DaysOfWeek.Sunday) ? "1" : "0";
            // All three timeband values stay null if Availability or Timeband is missing.
            StartTime = vehiclePassengerInfoEquipment.Availability?.Timeband?.StartTime;
            EndTime = vehiclePassengerInfoEquipment.Availability?.Timeband?.EndTime;
            DayOffset = vehiclePassengerInfoEquipment.Availability?.Timeband?.DayOffset;
        }
    }
}
