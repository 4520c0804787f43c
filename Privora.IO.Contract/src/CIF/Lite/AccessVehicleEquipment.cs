/*
 * Flattens a vehicle's accessibility equipment from the contract model into a serializable record
 * of plain strings, so that it can be written out as rows. The second constructor copies the
 * equipment attributes one by one. It turns a DaysOfWeek flag set into seven "1"/"0" day columns.
 * It lifts the start time, end time and day offset out of the nested availability timeband.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class AccessVehicleEquipment
    {
        public int Id { get; set; }
        public string LowFloor { get; set; }
        public string Hoist { get; set; }
        public string HoistOperatingRadius { get; set; }
        public string Ramp { get; set; }
        public string RampBearingCapacity { get; set; }
        public string NumberOfSteps { get; set; }
        public string BoardingHeight { get; set; }
        public string GapToPlatform { get; set; }
        public string WidthOfAccessArea { get; set; }
        public string HeightOfAccessArea { get; set; }
        public string AutomaticDoors { get; set; }
        public string SuitableFor { get; set; }
        public string AssistanceNeeded { get; set; }
        public string AssistedBoardingLocation { get; set; }
        public string GuideDogsAllowed { get; set; }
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

        public AccessVehicleEquipment() { }

        /// <summary>
        /// Each day column is "1" when its flag is set in operatingDays, else "0". For example,
        /// Monday|Friday gives Monday="1", Friday="1" and the other five "0". The source equipment
        /// must be non-null, because its members are read without a null check.
        /// </summary>
        public AccessVehicleEquipment(Contract.AccessVehicleEquipment accessVehicleEquipment, DaysOfWeek operatingDays)
        {
            LowFloor = accessVehicleEquipment.LowFloor;
            Hoist = accessVehicleEquipment.Hoist;
            HoistOperatingRadius = accessVehicleEquipment.HoistOperatingRadius;
            Ramp = accessVehicleEquipment.Ramp;
            RampBearingCapacity = accessVehicleEquipment.RampBearingCapacity;
            NumberOfSteps = accessVehicleEquipment.NumberOfSteps;
            BoardingHeight = accessVehicleEquipment.BoardingHeight;
            GapToPlatform = accessVehicleEquipment.GapToPlatform;
            WidthOfAccessArea = accessVehicleEquipment.WidthOfAccessArea;
            HeightOfAccessArea = accessVehicleEquipment.HeightOfAccessArea;
            AutomaticDoors = accessVehicleEquipment.AutomaticDoors;
            SuitableFor = accessVehicleEquipment.SuitableFor;
            AssistanceNeeded = accessVehicleEquipment.AssistanceNeeded;
            GuideDogsAllowed = accessVehicleEquipment.GuideDogsAllowed;
            Name = accessVehicleEquipment.Name;
            Monday = operatingDays.HasFlag(DaysOfWeek.Monday) ? "1" : "0";
            Tuesday = operatingDays.HasFlag(DaysOfWeek.Tuesday) ? "1" : "0";
            Wednesday = operatingDays.HasFlag(DaysOfWeek.Wednesday) ? "1" : "0";
            Thursday = operatingDays.HasFlag(DaysOfWeek.Thursday) ? "1" : "0";
            Friday = operatingDays.HasFlag(DaysOfWeek.Friday) ? "1" : "0";
            Saturday = operatingDays.HasFlag(DaysOfWeek.Saturday) ? "1" : "0";
            Sunday = operatingDays.HasFlag(DaysOfWeek.Sunday) ? "1" : "0";
            // The null-conditional chain leaves StartTime, EndTime and DayOffset null when either
            // Availability or its Timeband is missing, instead of throwing.
            StartTime = accessVehicleEquipment.Availability?.Timeband?.StartTime;
            EndTime = accessVehicleEquipment.Availability?.Timeband?.EndTime;
            DayOffset = accessVehicleEquipment.Availability?.Timeband?.DayOffset;
        }
    }
}
