/*
 * Builds one TXC VehicleJourney for each CIF journey in the base options. Each journey is linked
 * to a PTI service found through a code built from the operator's licence and the route number.
 * The operator-to-licence map supplies the licence, and a generated unregistered-service number is
 * the fallback. SetRegularDayType overrides the base class's day mapping.
 */
using Privora.IO.Contract;
using Privora.IO.Contract.Model.TXC;
using Privora.IO.Contract.Model.TXC_PTI;
using Privora.IO.Core.Helper.CIFToTXC;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper.CIFToTXCPTI
{
    public sealed class TXCPTIVehilceJourneyConverter : VehicleJourneyConverterBase
    {
        /// <summary>
        /// Every journey needs a service here whose ServiceCode matches, or FillVehicleJourneys
        /// throws.
        /// </summary>
        private readonly List<ServicePTI> _services;
        /// <summary>
        /// Maps operator code to licence number. It may be null, in which case every journey gets a
        /// generated licence.
        /// </summary>
        private readonly Dictionary<string, string> _nocLicenseMapUsedInCifFile;



        public TXCPTIVehilceJourneyConverter(ITXCVehicleJourneyBaseOptions<TXCVehicleJourneyBaseOptions> tXCVehicleJourneyOptions, List<ServicePTI> services, Dictionary<string, string> NocLicenseMapUsedInCifFile)
            : base(tXCVehicleJourneyOptions)
        {
            _services = services;
            _nocLicenseMapUsedInCifFile = NocLicenseMapUsedInCifFile;
        }

        public List<VehicleJourney> FillVehicleJourneys()
        {
            var result = new List<VehicleJourney>();
            foreach (var journey in _tXCVehicleJourneyOptions.Journeys)
            {
                string licence = string.Empty;
                if (_nocLicenseMapUsedInCifFile != null && _nocLicenseMapUsedInCifFile.ContainsKey(journey.Header.Operator))
                {
                    licence = _nocLicenseMapUsedInCifFile[journey.Header.Operator];
                }

                if (string.IsNullOrEmpty(licence))
                {
                    licence = TXCPTIConverter.CreateUnRegisteredServiceLicenceNumber(journey.Header.Operator, journey.Header.RouteNumberId);
                }

                // The code is the licence with '/' turned into ':', then ':' and the route id. For
                // example, licence PB0001234/56 and route X1 give PB0001234:56:X1. First throws
                // InvalidOperationException when no service matches.
                var service = _services.First(s => s.ServiceCode == licence.Replace('/', ':') + ":" + journey.Header.RouteNumberId);
                var vehicleJourney = ConvertToTXCVehicleJourney(journey, service?.ServiceCode, service?.Lines?.FirstOrDefault()?.Id, service?.OperatingPeriods);
                SetNotes(journey, vehicleJourney);
                // A journey that refers to another journey through VehicleJourneyRef drops its own
                // pattern reference; otherwise the CIF journey's pattern reference is kept.
                vehicleJourney.JourneyPatternRef = vehicleJourney.VehicleJourneyRef == null ? journey.JourneyPatternRef : null;
                FillVehicleJourneyOperational(journey, vehicleJourney);

                result.Add(vehicleJourney);
            }
            return result;
        }

        /// <summary>
        /// Marks each operated day with an empty string, and both branches give the same marking.
        /// In the first branch, days that are not run are left unassigned; in the second they are
        /// set to null. For example, a Monday to Saturday journey gets Monday through Saturday set
        /// to empty, and Sunday is not touched.
        /// </summary>
        public override WeekDays SetRegularDayType(QSGroup journey)
        {
            var retValue = new WeekDays();

            if (journey.Header.IsOperatesOnMonday && journey.Header.IsOperatesOnTuesday && journey.Header.IsOperatesOnWednesday && journey.Header.IsOperatesOnThursday && journey.Header.IsOperatesOnFriday)
            {
                if (journey.Header.IsOperatesOnSaturday == true)
                {
                    retValue.Monday = string.Empty;
                    retValue.Tuesday = string.Empty;
                    retValue.Wednesday = string.Empty;
                    retValue.Thursday = string.Empty;
                    retValue.Friday = string.Empty;
                    retValue.Saturday = string.Empty;
                    if (journey.Header.IsOperatesOnSunday == true)
                    {
                        retValue.Sunday = string.Empty;
                    }
                }
                else
                {
                    if (journey.Header.IsOperatesOnSunday == true)
                    {
                        retValue.Sunday = string.Empty;
                    }
                    retValue.Monday = string.Empty;
                    retValue.Tuesday = string.Empty;
                    retValue.Wednesday = string.Empty;
                    retValue.Thursday = string.Empty;
                    retValue.Friday = string.Empty;
                }
            }
            else
            {
                retValue.Friday = journey.Header.IsOperatesOnFriday ? string.Empty : null;
                retValue.Monday = journey.Header.IsOperatesOnMonday ? string.Empty : null;
                retValue.Tuesday = journey.Header.IsOperatesOnTuesday ? string.Empty : null;
                retValue.Wednesday = journey.Header.IsOperatesOnWednesday ? string.Empty : null;
                retValue.Thursday = journey.Header.IsOperatesOnThursday ? string.Empty : null;
                retValue.Sunday = journey.Header.IsOperatesOnSunday ? string.Empty : null;
                retValue.Saturday = journey.Header.IsOperatesOnSaturday ? string.Empty : null;
            }
            return retValue;
        }
    }
}
