/*
 * Builds one PTI service record for each distinct route number and operator pair found in the CIF
 * journeys held by the options object, extending the base CIF-to-TXC service converter.
 * FillServices drives the work: for each pair it resolves a licence-based service code, builds
 * journey patterns from the matching master journeys, adds coach accessibility data and derives
 * line ids and inbound and outbound descriptions. Building journey patterns writes each pattern id
 * back onto its master journey. The later interchange pass relies on those ids, so every service
 * must be built before interchanges are set.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Privora.IO.Contract.Model.TXC_PTI;
using Privora.IO.Contract;
using Privora.IO.Contract.Model;
using Privora.IO.Core.Extensions;
using System.Text;

namespace Privora.IO.Core.Helper.CIFToTXCPTI
{
    /// <summary>
    /// Reads journeys, master journeys, QL groups, licence maps and accessibility records from the
    /// shared options object held by the base class.
    /// </summary>
    public sealed class TXCPTIServiceConverter : CIFToTXC.ServiceConverter
    {
        /// <summary>
        /// The base converter receives empty QD and ZS line lists, because the data used here comes
        /// from the options object.
        /// </summary>
        public TXCPTIServiceConverter(ITXCServiceOptions<TXCServiceOptions> tXCServiceOptions) : base(tXCServiceOptions, new List<QDLine>(), new List<ZSLine>())
        {
        }

        /// <summary>
        /// Each route number and operator pair yields exactly one service, seeded from the first
        /// journey with that key; stop names are looked up in stops and vehicle modes are mapped
        /// through modeMapper.
        /// </summary>
        public List<ServicePTI> FillServices(Dictionary<string, NaPTANStop> stops, Dictionary<string, string> modeMapper)
        {
            var services = new List<ServicePTI>();

            foreach (QsVehicleJourney journey in _tXCServiceOptions.Journeys.GroupBy(qs => new { qs.Header.RouteNumberId, qs.Header.Operator }).Select(qs => qs.First()).ToList())
            {
                // A missing map, a missing operator key or an empty mapped value all fall through
                // to an unregistered licence number built from operator and route number.
                string licenceNumber = _tXCServiceOptions.NocLicenseMapUsedInCifFile != null && _tXCServiceOptions.NocLicenseMapUsedInCifFile.ContainsKey(journey.Header.Operator) ?
                                        _tXCServiceOptions.NocLicenseMapUsedInCifFile[journey.Header.Operator] : string.Empty;
                if (string.IsNullOrEmpty(licenceNumber))
                {
                    licenceNumber = TXCPTIConverter.CreateUnRegisteredServiceLicenceNumber(journey.Header.Operator, journey.Header.RouteNumberId);
                }

                // Slashes in the licence become colons, so licence "AB1/2" with route "7" gives
                // service code "AB1:2:7".
                var service = new ServicePTI
                {
                    CreationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime(),
                    RevisionNumber = "1",
                    ModificationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime(),
                    Modification = "new",
                    ServiceCode = licenceNumber.Replace('/', ':') + ":" + journey.Header.RouteNumberId,
                    PrivateCode = journey.Header.RouteNumberId ?? "",
                    RegisteredOperatorRef = journey.Header.Operator ?? "",
                    Lines = new List<LinePTI> { new LinePTI { LineName = journey.Header.RouteNumberId ?? ""
                        } },

                    OperatingPeriods = new List<DateRange> { GetOperatingDates(journey) },
                    PublicUse = true,
                    StandardServices = SetStandardServices(journey, stops, _tXCServiceOptions.TxcRouteReferences, true),
                    Mode = SetMode(modeMapper, journey.Header.VehicleType.ToLower())
                };

                // Runs after the initializer because it matches accessibility records against
                // RegisteredOperatorRef, which must already be set.
                FillAccessibilityInformationBasedOnMode(service, journey.Header.VehicleType);
                // Must follow StandardServices assignment, since line descriptions are read from
                // the journey patterns' destination displays.
                UpdateLineElements(service, journey);
                services.Add(service);
            }

            // Interchanges are built once every journey pattern reference has been assigned.
            foreach (ServicePTI service in services)
            {
                // The interchange builder is called once per service, after the loop above has set
                // JourneyPatternRef on every master journey.
                service.JourneyPatternInterchange = SetJourneyPatternInterchange();
            }
            return services;
        }

        /// <summary>
        /// Produces a single standard service whose journey patterns come from the master journeys
        /// sharing the journey's route number and operator; txcRouteRefs maps master journey ids to
        /// route refs.
        /// </summary>
        private List<StandardServicePTI> SetStandardServices(QSGroup journey, IDictionary<string, NaPTANStop> stops, Dictionary<int, string> txcRouteRefs = null, bool isPTIProfile = false)
        {
            var standardService = new StandardServicePTI { JourneyPatterns = new List<JourneyPatternPTI>() };
            var masterJourneysofJourney = _tXCServiceOptions.MasterJourneys.Where(j => j.Header.RouteNumberId == journey.Header.RouteNumberId && j.Header.Operator == journey.Header.Operator).ToList();
            try
            {
                // Assigning origins and destinations for the standard servicing
                var masterJourney = masterJourneysofJourney.OrderBy(j => j.StopsCount).Last();
                standardService.Origin = SetStop(stops, masterJourney.Stops[0].Location);
                standardService.Destination = SetStop(stops, masterJourney.Stops.Last().Location);

                // Master journeys without stops get no pattern and so keep their previous
                // JourneyPatternRef.
                foreach (QsVehicleJourney masterJourneyVar in masterJourneysofJourney.Where(jj => jj.Stops.Any()))
                {

                    // Pattern ids are "JP" plus the master journey id, so journey 12 gives "JP12";
                    // direction is lowercased so it matches the comparisons in UpdateLineElements.
                    var jp = new JourneyPatternPTI
                    {
                        Id = $"JP{masterJourneyVar.Id}",
                        CreationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime(),
                        RevisionNumber = "1",
                        ModificationDateTime = TXCPTIDateHelper.GetPTIDateFormatForCurrentDateTime(),
                        Modification = "new",
                        Direction = masterJourneyVar.Header.RouteDirection.ToTXCDirection().ToString().ToLower(),
                        JourneyPatternSectionRefs = new List<JourneyPatternSectionRefs>()
                    };
                    if (isPTIProfile && txcRouteRefs != null && txcRouteRefs.ContainsKey(masterJourneyVar.Id))
                    {
                        jp.RouteRef = txcRouteRefs[masterJourneyVar.Id];
                    }

                    // One section ref per distinct JourneyPatternSectionRef, in order of first
                    // appearance along the stops.
                    foreach (BaseQSStop stop in masterJourneyVar.Stops.GroupBy(stop => new { stop.JourneyPatternSectionRef }).Select(qs => qs.First()).ToList())
                    {
                        jp.JourneyPatternSectionRefs.Add(new Contract.JourneyPatternSectionRefs() { Value = stop.JourneyPatternSectionRef });
                    }

                    jp.DestinationDisplay = String.Empty;
                    // The QL group whose location equals the pattern's last stop supplies the
                    // display text; without a match the display stays empty.
                    if (_tXCServiceOptions.QlGroups.Any())
                    {
                        var qlgroup = _tXCServiceOptions.QlGroups.Where(ql => ql.LLine.Location == masterJourneyVar.Stops.Last().Location).ToArray();
                        jp.DestinationDisplay = qlgroup.Any() ? qlgroup.First().LLine.FullLocation : string.Empty;
                    }
                    // In the PTI profile the display is replaced by "origin - destination" stop
                    // names; FillServices passes true, so its calls always take this form.
                    if (isPTIProfile)
                    {
                        jp.DestinationDisplay = SetStop(stops, masterJourneyVar.Stops.FirstOrDefault().Location) + " - " + SetStop(stops, masterJourneyVar.Stops.LastOrDefault().Location);
                    }
                    standardService.JourneyPatterns.Add(jp);

                    // reference master journey pattern id to the journey while saving serivce as per TXC scheme
                    masterJourneyVar.JourneyPatternRef = jp.Id;
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message adds the route number
                // and operator to the original message.
                throw new Exception($"[{ex.Message}][RouteNumberId: {journey.Header.RouteNumberId}][Operator: {journey.Header.Operator}]");
            }
            return new List<StandardServicePTI> { standardService };
        }

        /// <summary>
        /// Applies only to coach services (case-insensitive); the 156 records are applied first,
        /// then the 145 records, which fill in objects without replacing those already present.
        /// </summary>
        private void FillAccessibilityInformationBasedOnMode(ServicePTI service, string mode)
        {
            if (mode.ToLower() != "coach")
            {
                return; //not needed for anyother mode
            }

            var acceesibility156 = _tXCServiceOptions.Accessibility156s;
            var acceesibility145 = _tXCServiceOptions.Accessibility145s;

            if (acceesibility156 != null)
            {
                // Only the first record matching the registered operator with a coach vehicle mode
                // is used.
                var associatedAF = acceesibility156.Where(a => a.LanronorOperatorCode == service.RegisteredOperatorRef && a.VehicleMode.ToLower() == "coach").ToArray();
                if (associatedAF.IsNotNullOrEmpty())
                {
                    var data = associatedAF.First();
                    service.VehicleType = service.VehicleType ?? new ServiceVehicleType();

                    // When the vehicle type has neither equipment nor a wheelchair flag, it is
                    // rebuilt with empty equipment and wheelchair equipment objects.
                    if (service.VehicleType is null || (service.VehicleType.VehicleEquipment is null && service.VehicleType.WheelchairAccessible is null))
                    {
                        service.VehicleType = new ServiceVehicleType()
                        {
                            VehicleEquipment = new VehicleEquipment()
                            {
                                WheelchairVehicleEquipment = new WheelchairVehicleEquipment()
                            }
                        };
                    }
                    else
                    {
                        service.VehicleType = service.VehicleType;
                    }

                    service.VehicleType.VehicleEquipment.WheelchairVehicleEquipment = service.VehicleType.VehicleEquipment.WheelchairVehicleEquipment ?? new WheelchairVehicleEquipment();
                    // A booking requirement is written as the strings "true" and "1" wheelchair
                    // area; a phone contact is added only when a number is given.
                    if (data.IsWheelchairBooking)
                    {
                        service.VehicleType.VehicleEquipment.WheelchairVehicleEquipment.BookingRequired = data.IsWheelchairBooking.ToString().ToLower();
                        service.VehicleType.VehicleEquipment.WheelchairVehicleEquipment.NumberOfWheelChairAreas = 1.ToString();
                        if (!string.IsNullOrEmpty(data.BookingPhoneNumber))
                        {
                            service.VehicleType.VehicleEquipment.WheelchairVehicleEquipment.ContactTelephoneNumber = new ContactTelephoneNumber()
                            {
                                TelNationalNumber = data.BookingPhoneNumber
                            };
                        }
                    }
                }
            }

            if (acceesibility145 != null)
            {
                var associatedAF = acceesibility145.Where(a => a.OperatorCode == service.RegisteredOperatorRef && a.VehicleMode.ToLower() == "coach").ToArray();
                if (associatedAF.IsNotNullOrEmpty())
                {
                    var data = associatedAF.First();
                    // Nothing is written unless the record gives a floor type or a suitable-for
                    // flag.
                    if (data.FloorType != FloorTypes.None || data.HasSuitableFor)
                    {
                        service.VehicleType = service.VehicleType ?? new ServiceVehicleType();

                        if (data.FloorType != FloorTypes.None || data.HasSuitableFor)
                        {
                            service.VehicleType.VehicleEquipment = service.VehicleType.VehicleEquipment ?? new VehicleEquipment();
                            service.VehicleType.VehicleEquipment.AccessVehicleEquipment = service.VehicleType.VehicleEquipment.AccessVehicleEquipment ?? new AccessVehicleEquipment();
                            service.VehicleType.VehicleEquipment.WheelchairVehicleEquipment = service.VehicleType.VehicleEquipment.WheelchairVehicleEquipment ?? new WheelchairVehicleEquipment();
                            if (data.FloorType != FloorTypes.None)
                            {
                                // Any floor type other than None sets LowFloor, "true" only for LF
                                // and "false" otherwise.
                                service.VehicleType.VehicleEquipment.AccessVehicleEquipment.LowFloor = (data.FloorType == FloorTypes.LF).ToString().ToLower();
                            }
                            // A ramp is recorded only for low-floor vehicles that are also
                            // wheelchair accessible.
                            if (data.FloorType == FloorTypes.LF && data.IsWheelchairAccessible)
                            {
                                service.VehicleType.VehicleEquipment.AccessVehicleEquipment.Ramp = true.ToString().ToLower();
                            }
                            service.VehicleType.WheelchairAccessible = data.IsWheelchairAccessible.ToString().ToLower();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins the strings with " - " between items and none at the ends, so ["A - B", "A - C"]
        /// gives "A - B - A - C" and an empty sequence gives "".
        /// </summary>
        private string GetDescription(IEnumerable<string> displayStrings)
        {
            var description = new StringBuilder();
            var index = 0;
            foreach (var item in displayStrings)
            {
                description.Append(item);
                if (index < displayStrings.Count() - 1)
                {
                    description.Append(" - ");
                }
                index++;
            }
            return description.ToString();
        }

        /// <summary>
        /// The start is the earliest start date and the end the latest end date among journeys with
        /// this route number and operator, both formatted yyyy-MM-dd. The seed journey is in that
        /// set, so Min and Max always have input.
        /// </summary>
        private DateRange GetOperatingDates(QsVehicleJourney journey)
        {
            // Dates are taken across every journey with this route number and operator, the same
            // key used to group services.
            var availableToDateMax = _tXCServiceOptions.Journeys.Where(qs => qs.Header.RouteNumberId == journey.Header.RouteNumberId && qs.Header.Operator == journey.Header.Operator).Max(qs => qs.Header.EndDateOfOperation);
            // An end date one year or more past today is treated as open-ended and sent as null.
            var availableToDateTime = availableToDateMax >= DateTime.Today.AddYears(1) ? null : (DateTime?)availableToDateMax;
            var availableFromDateTime = _tXCServiceOptions.Journeys.Where(qs => qs.Header.RouteNumberId == journey.Header.RouteNumberId && qs.Header.Operator == journey.Header.Operator).Min(qs => qs.Header.StartDateOfOperation).Date;
            return new DateRange(availableFromDateTime.ToString("yyyy-MM-dd"), availableToDateTime.HasValue ? availableToDateTime.Value.Date.ToString("yyyy-MM-dd") : null);
        }

        /// <summary>
        /// Sets each line id to "operator:serviceCode:lineName:", so operator "OP", code "AB1:2:7"
        /// and line "7" give "OP:AB1:2:7:7:".
        /// </summary>
        private void UpdateLineElements(ServicePTI service, QsVehicleJourney journey)
        {
            service?.Lines.ForEach(l => l.Id = journey.Header.Operator + ":" + service.ServiceCode + ":" + l.LineName + ":");

            foreach(LinePTI line in service.Lines)
            {
                var standardService =  service.StandardServices.FirstOrDefault();
                // Only the first standard service is examined; patterns are matched on the
                // lowercase direction strings written in SetStandardServices.
                var inboundJourneyPattern = standardService != null ? standardService.JourneyPatterns.Where(jp => jp.Direction == TXCDirection.Inbound.ToString().ToLower()).Distinct() : null ;
                if (inboundJourneyPattern != null && inboundJourneyPattern.Any())
                {
                    // Origin is the text before the first hyphen of the first pattern's display,
                    // and destination the text after the last hyphen of the last pattern's
                    // display, relying on the "origin - destination" form.
                    var inboundStartStrings = inboundJourneyPattern.FirstOrDefault().DestinationDisplay;
                    var inboundEndStrings = inboundJourneyPattern.LastOrDefault().DestinationDisplay;
                    line.InboundDescription = new InboundDescription()
                    {
                        Origin = inboundStartStrings.Split('-').FirstOrDefault().Trim(),
                        Destination = inboundEndStrings.Split('-').LastOrDefault().Trim(),
                        Description = GetDescription(inboundJourneyPattern.Select(jp => jp.DestinationDisplay).Distinct()),
                    };
                }

                // Outbound patterns are handled exactly as inbound ones above, filling the
                // outbound description instead.
                var outBoundJourneyPattern = standardService != null ? standardService.JourneyPatterns.Where(jp => jp.Direction == TXCDirection.Outbound.ToString().ToLower()).Distinct() : null;
                if (outBoundJourneyPattern != null && outBoundJourneyPattern.Any())
                {
                    var outBoundStartStrings = outBoundJourneyPattern.FirstOrDefault().DestinationDisplay;
                    var outBoundEndStrings = outBoundJourneyPattern.LastOrDefault().DestinationDisplay;
                    line.OutboundDescription = new OutboundDescription()
                    {
                        Origin = outBoundStartStrings.Split('-').FirstOrDefault().Trim(),
                        Destination = outBoundEndStrings.Split('-').LastOrDefault().Trim(),
                        Description = GetDescription(outBoundJourneyPattern.Select(jp => jp.DestinationDisplay).Distinct())
                    };
                }
            }
        }
    }
}
