/*
 * Converts each CIF journey in the options into a TXC vehicle journey, pairs it with its service
 * from the supplied list, and leaves the shared steps to the base class. FillVehicleJourneys runs
 * the steps in a fixed order: core fields and operating profile, then notes, then the journey
 * pattern reference, then vehicle type. The base class asks this class for the weekly day pattern
 * through SetRegularDayType.
 */
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Core.Helper.CIFToTXCPTI;
using PointMap;

namespace Privora.IO.Core.Helper.CIFToTXC
{
    public class VehicleJourneyConverter : VehicleJourneyConverterBase
    {
        /// <summary>
        /// Services are matched by code, which is the route number and operator joined with an
        /// underscore.
        /// </summary>
        private readonly List<Service> _services;

        public VehicleJourneyConverter(ITXCVehicleJourneyBaseOptions<TXCVehicleJourneyBaseOptions> tXCVehicleJourneyOptions, List<Service> services) : base(tXCVehicleJourneyOptions)
        {
            _services = services;
        }

        /// <summary>
        /// A full Monday–Friday run is collapsed into one marker. Adding Saturday and Sunday gives
        /// MondayToSunday, adding Saturday alone gives MondayToSaturday, and adding Sunday alone
        /// gives MondayToFriday plus Sunday. Any other mix sets each day on its own. string.Empty
        /// marks a day as set and null leaves it unset.
        /// </summary>
        public override WeekDays SetRegularDayType(QSGroup journey)
        {
            var weekdays = new WeekDays();

            if (journey.Header.IsOperatesOnMonday && journey.Header.IsOperatesOnTuesday && journey.Header.IsOperatesOnWednesday && journey.Header.IsOperatesOnThursday && journey.Header.IsOperatesOnFriday)
            {
                if (journey.Header.IsOperatesOnSaturday)
                {
                    if (journey.Header.IsOperatesOnSunday)
                    {
                        weekdays.MondayToSunday = string.Empty;
                    }
                    else
                    {
                        weekdays.MondayToSaturday = string.Empty;
                    }
                }
                else
                {
                    if (journey.Header.IsOperatesOnSunday)
                    {
                        weekdays.Sunday = string.Empty;
                    }

                    weekdays.MondayToFriday = string.Empty;
                }
            }
            else
            {
                weekdays.Friday = journey.Header.IsOperatesOnFriday ? string.Empty : null;
                weekdays.Monday = journey.Header.IsOperatesOnMonday ? string.Empty : null;
                weekdays.Tuesday = journey.Header.IsOperatesOnTuesday ? string.Empty : null;
                weekdays.Wednesday = journey.Header.IsOperatesOnWednesday ? string.Empty : null;
                weekdays.Thursday = journey.Header.IsOperatesOnThursday ? string.Empty : null;
                weekdays.Sunday = journey.Header.IsOperatesOnSunday ? string.Empty : null;
                weekdays.Saturday = journey.Header.IsOperatesOnSaturday ? string.Empty : null;
            }

            return weekdays;
        }

        public List<VehicleJourney> FillVehicleJourneys()
        {
            var vehicleJourneys = new List<VehicleJourney>();
            foreach (var journey in _tXCVehicleJourneyOptions.Journeys)
            {
                // Route X1 with operator ABC looks up service code X1_ABC, and its line ref
                // becomes l_X1_ABC.
                var service = _services.FirstOrDefault(s => s.ServiceCode == journey.Header.RouteNumberId + "_" + journey.Header.Operator);
                var routeId = "l_" + journey.Header.RouteNumberId + "_" + journey.Header.Operator;
                var vehicleJourney = ConvertToTXCVehicleJourney(journey, service.ServiceCode, routeId, service.OperatingPeriods);
                SetNotes(journey, vehicleJourney);
                // Only a journey that is its own master (VehicleJourneyRef null) keeps a journey
                // pattern; the others point to their master instead. This must run after
                // ConvertToTXCVehicleJourney, which sets VehicleJourneyRef.
                vehicleJourney.JourneyPatternRef = vehicleJourney.VehicleJourneyRef == null ? journey.JourneyPatternRef : null;
                FillVehicleJourneyOperational(journey, vehicleJourney);
                vehicleJourneys.Add(vehicleJourney);
            }
            return vehicleJourneys;
        }
    }
}
