/*
 * Prepares a TransXChange model for writing as a chosen schema version. ConsistencyUpdate first
 * runs DowngradeToVersion21 when the target is 2.1 but the model is not. It then sets the schema
 * location, registration-document flag and schema version to match the target. The downgrade
 * strips elements through TxcNonSupportedElementsHelper and shortens operator short names.
 */
using System;
using System.Linq;
using Privora.IO.Contract;

namespace Privora.IO.Core.Helper.TXC
{
    public class TxcDowngradeHelper
    {
        private readonly TXCVersion _txcVersion;
        /// <summary>
        /// Longest operator short name kept for version 2.1.
        /// </summary>
        private const int V21OperatorShortNameMaxLength = 24;
        public TransXChange Txc { get; set; }
        public TxcDowngradeHelper(TransXChange TXC, TXCVersion txcVersion)
        {
            Txc = TXC;
            _txcVersion = txcVersion;
        }

        public void ConsistencyUpdate()
        {
            // A model already at "2.1" is not downgraded again, but its header fields are still
            // rewritten below.
            if (Txc.SchemaVersion != "2.1" &&
                _txcVersion == TXCVersion.V21)
            {
                DowngradeToVersion21();
            }

            // Only V21 and V25 have cases; any other target leaves the header fields as they are.
            switch (_txcVersion)
            {
                case TXCVersion.V21:
                    Txc.SchemaLocation =
                        "http://www.transxchange.org.uk/ http://www.transxchange.org.uk/schema/2.1/TransXChange_general.xsd";
                    Txc.RegistrationDocument = "false";
                    Txc.SchemaVersion = "2.1";
                    break;
                case TXCVersion.V25:
                    Txc.SchemaLocation =
                        "http://www.transxchange.org.uk/ http://www.transxchange.org.uk/schema/2.5/TransXChange_general.xsd";
                    Txc.SchemaVersion = "2.5";
                    Txc.RegistrationDocument = "true";
                    break;
            }
        }

        public void DowngradeToVersion21()
        {
            RemoveTxcElementsNotSupportedInV21();
            TrimOperatorShortNameToMaxAllowedLength();
        }

        private void RemoveTxcElementsNotSupportedInV21()
        {
            TxcNonSupportedElementsHelper.RemoveFromVehicleJourneys(Txc.VehicleJourneys);
            TxcNonSupportedElementsHelper.RemoveFromJourneyPatternSections(Txc.JourneyPatternSections);
            TxcNonSupportedElementsHelper.RemoveFromServices(Txc.Services);
            TxcNonSupportedElementsHelper.HandleOperatingProfileHolidays(Txc.VehicleJourneys, Txc.Services);
            TxcNonSupportedElementsHelper.RemoveFromStopPoints(Txc.StopPoints?.StopPoints);
            // The only step whose result is assigned back to the model; it also receives the
            // vehicle journeys.
            Txc.ServiceCalendars = TxcNonSupportedElementsHelper.RemoveServiceCalendars(Txc.ServiceCalendars, Txc.VehicleJourneys);
            TxcNonSupportedElementsHelper.RemoveAccessibilityBookings(Txc.Operators);
            TxcNonSupportedElementsHelper.RemoveFromRouteSections(Txc.RouteSections);
        }

        private void TrimOperatorShortNameToMaxAllowedLength()
        {
            // Keeps at most the first 24 characters: a 30-character name becomes its first 24, and
            // a 10-character name is unchanged. Skipped when the Operators list is null.
            Txc.Operators.Operators?.ForEach(o =>
                o.OperatorShortName = o.OperatorShortName.Substring(0,
                    Math.Min(V21OperatorShortNameMaxLength, o.OperatorShortName.Length)));
        }
    }
}
