/*
 * Flattens one wheelchair equipment record into string columns: suitability, booking flag, name,
 * area count and dimensions, a booking telephone number, operating days as "1"/"0", and the
 * availability timeband. The size and count values are copied as the strings they already are,
 * with no parsing or unit change. Nested parts are read with null-conditional access, so a missing
 * telephone or availability gives null columns. Id is left at 0 by both constructors.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class WheelchairVehicleEquipment
    {
        public int Id { get; set; }

        public string SuitableFor { get; set; }

        public string BookingRequired { get; set; }

        public string Name { get; set; }

        public string NumberOfWheelChairAreas { get; set; }

        public string WidthOfAccessArea { get; set; }

        public string HeightOfAccessArea { get; set; }

        public string WheelchairTurningCircle { get; set; }

        public string BookingNumber { get; set; }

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

        public WheelchairVehicleEquipment()
        {
            
        }

        /// <summary>
        /// The source record must not be null, because its direct properties are read without a
        /// check.
        /// </summary>
        public WheelchairVehicleEquipment(Contract.WheelchairVehicleEquipment wheelchairVehicleEquipment, DaysOfWeek operatingDays)
        {
            SuitableFor = wheelchairVehicleEquipment.SuitableFor;
            BookingRequired = wheelchairVehicleEquipment.BookingRequired;
            Name = wheelchairVehicleEquipment.Name;
            NumberOfWheelChairAreas = wheelchairVehicleEquipment.NumberOfWheelChairAreas;
            WidthOfAccessArea = wheelchairVehicleEquipment.WidthOfAccessArea;
            HeightOfAccessArea = wheelchairVehicleEquipment.HeightOfAccessArea;
            WheelchairTurningCircle = wheelchairVehicleEquipment.WheelchairTurningCircle;
            // Only the national number part of the contact telephone is kept. With no
            // ContactTelephoneNumber, BookingNumber is null.
            BookingNumber = wheelchairVehicleEquipment.ContactTelephoneNumber?.TelNationalNumber;
            // For example, MondayToSaturday (value 126) gives "1" for Monday to Saturday and "0"
            // for Sunday, because bit 1 (Sunday) is not set.
            Monday = operatingDays.HasFlag(DaysOfWeek.Monday) ? "1" : "0";
            Tuesday = operatingDays.HasFlag(DaysOfWeek.Tuesday) ? "1" : "0";
            Wednesday = operatingDays.HasFlag(DaysOfWeek.Wednesday) ? "1" : "0";
            Thursday = operatingDays.HasFlag(DaysOfWeek.Thursday) ? "1" : "0";
            Friday = operatingDays.HasFlag(DaysOfWeek.Friday) ? "1" : "0";
            Saturday = operatingDays.HasFlag(DaysOfWeek.Saturday) ? "1" : "0";
            Sunday = operatingDays.HasFlag(DaysOfWeek.Sunday) ? "1" : "0";
            // The start time, end time and day offset all stay null when Availability or its
            // Timeband is null.
            StartTime = wheelchairVehicleEquipment.Availability?.Timeband?.StartTime;
            EndTime = wheelchairVehicleEquipment.Availability?.Timeband?.EndTime;
            DayOffset = wheelchairVehicleEquipment.Availability?.Timeband?.DayOffset;
        }
    }
}
