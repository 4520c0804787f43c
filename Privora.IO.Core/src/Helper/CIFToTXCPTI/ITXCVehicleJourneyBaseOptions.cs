/*
 * Inputs for vehicle journey building: a mutable journey list, a master journey array, QV records
 * and SoCodes strings.
 */
using Privora.IO.Contract;
using System.Collections.Generic;


namespace Privora.IO.Core.Helper.CIFToTXCPTI
{
    public interface ITXCVehicleJourneyBaseOptions<T>
    {
        List<QsVehicleJourney> Journeys { get; set; }

        QsVehicleJourney[] MasterJourneys { get; set; }

        List<QVLine> QVLines { get; set; }

        List<string> SoCodes { get; set; }
    }
}
