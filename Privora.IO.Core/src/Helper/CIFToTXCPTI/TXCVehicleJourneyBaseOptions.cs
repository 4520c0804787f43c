/*
 * Holds the inputs for vehicle-journey conversion as plain settable properties: CIF journeys,
 * master journeys, SO codes and QV lines.
 */
using Privora.IO.Contract;
using System.Collections.Generic;

namespace Privora.IO.Core.Helper.CIFToTXCPTI
{
    public sealed class TXCVehicleJourneyBaseOptions : ITXCVehicleJourneyBaseOptions<TXCVehicleJourneyBaseOptions>
    {
        public List<QsVehicleJourney> Journeys { get; set; }
        public QsVehicleJourney[] MasterJourneys { get; set; }
        public List<string> SoCodes { get; set; }
        public List<QVLine> QVLines { get; set; }
    }
}
