/*
 * Collects summary data from a set of TXC files by scanning their raw text with regular
 * expressions rather than parsing the XML. GetAllMetaData reads up to six files at once. For each
 * file it takes the schema version, the operating period dates and the vehicle mode, then merges
 * them into one TxcMetaData under a lock. All files must share one schema version. The result's
 * start and end are the earliest start and latest end found, and vehicle types are collected under
 * lowercase keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Privora.IO.Contract.Model.TXC.Interfaces;
using Privora.IO.Contract.Model.TXC.Outputs;

namespace Privora.IO.Core.Helper.TXC
{
    public class TxcMetaDataReader : ITxcMetaDataReader
    {
        /// <summary>
        /// Built once per reader. Each node pattern captures the text between an opening and
        /// closing tag of that exact name, and the SchemaVersion pattern captures a quoted
        /// SchemaVersion attribute value.
        /// </summary>
        private readonly Dictionary<string, Regex> _regexXmlNodeSearch = new Dictionary<string, Regex>
        {
            {"OperatingPeriod", GetContentFromSpecificXmlNode("OperatingPeriod")},
            {"StartDate", GetContentFromSpecificXmlNode("StartDate")},
            {"EndDate", GetContentFromSpecificXmlNode("EndDate")},
            {"Mode", GetContentFromSpecificXmlNode("Mode")},
            {"VehicleType", GetContentFromSpecificXmlNode("VehicleType")},
            {"VehicleTypeCode", GetContentFromSpecificXmlNode("VehicleTypeCode")},
            {"Description", GetContentFromSpecificXmlNode("Description")},
            {"SchemaVersion", new Regex("SchemaVersion=\"([\\s\\S]*?)\"",RegexOptions.Singleline)},
        };
        public TxcMetaData GetAllMetaData(params string[] txcPaths)
        {
            // Start and end begin at the opposite extremes, so the first usable date found
            // replaces them.
            var txcMetaData = new TxcMetaData
            {
                VehiclesTypes = new Dictionary<string, string>(),
                StartDate = DateTime.MaxValue,
                EndDate = DateTime.MinValue,
                SchemaVersion = string.Empty
            };
            try
            {
                Parallel.ForEach(txcPaths, new ParallelOptions { MaxDegreeOfParallelism = 6 }, (txcPath, state) =>
                {
                    var txcText = File.ReadAllText(txcPath);

                    var txcSchemaVersion = GetSchemaVersion(txcText);
                    if (txcSchemaVersion == string.Empty)
                    {
                        // Stop keeps further files from being started once one fails; the
                        // exception itself leaves the loop wrapped in an AggregateException.
                        state.Stop();
                        throw new InvalidDataException($"Invalid TXC File: {txcPath}");
                    }

                    var (operatingPeriodStartDate, OperatingPeriodEndDate) = GetOperationPeriodDates(txcText);

                    var vehiclesTypesInFile = GetTxcVehicleModeInSingleTxcFile(txcText);

                    // Set TxcMetaData outputs
                    lock (txcMetaData)
                    {
                        // The first file to reach the lock sets the version; any later file with a
                        // different version stops the loop and fails.
                        if (txcMetaData.SchemaVersion == string.Empty)
                        {
                            txcMetaData.SchemaVersion = txcSchemaVersion;
                        }else if (txcMetaData.SchemaVersion != txcSchemaVersion)
                        {
                            state.Stop();
                            throw new ArgumentException("TXC files should have same schema version");
                        }

                        // Start dates in year 1 are ignored and never set the earliest start;
                        // likewise, end dates in year 9999 are ignored below.
                        if (operatingPeriodStartDate.HasValue &&
                            operatingPeriodStartDate.Value.Year > DateTime.MinValue.Year &&
                            operatingPeriodStartDate.Value < txcMetaData.StartDate)
                        {
                            txcMetaData.StartDate = operatingPeriodStartDate.Value;
                        }

                        if (OperatingPeriodEndDate.HasValue &&
                            OperatingPeriodEndDate.Value.Year < DateTime.MaxValue.Year &&
                            OperatingPeriodEndDate > txcMetaData.EndDate)
                        {
                            txcMetaData.EndDate = OperatingPeriodEndDate.Value;
                        }

                        // When two files report the same lowercase key, the value from whichever
                        // file reaches the lock first is kept, and which file that is depends on
                        // parallel scheduling.
                        foreach (var vehicleMode in vehiclesTypesInFile.Where(vehicleMode =>
                            !txcMetaData.VehiclesTypes.ContainsKey(vehicleMode.Key)))
                        {
                            txcMetaData.VehiclesTypes.Add(vehicleMode.Key, vehicleMode.Value);
                        }
                    }


                });
            }
            catch (AggregateException exception)
            {
                // Rethrows only the first inner exception, so callers see the InvalidDataException
                // or ArgumentException raised for a file rather than the wrapper.
                throw exception.InnerExceptions.First();
            }

            // An "unknown" vehicle type is always present in the result.
            if (!txcMetaData.VehiclesTypes.ContainsKey("unknown".ToLower()))
            {
                txcMetaData.VehiclesTypes.Add("unknown".ToLower(), "Default value for Journeys without VehicleType");
            }

            // If no file gave a usable date, the start becomes DateTime.MinValue and the end
            // DateTime.MaxValue, leaving the period unbounded.
            if (txcMetaData.StartDate == DateTime.MaxValue)
            {
                txcMetaData.StartDate = DateTime.MinValue;
            }
            if (txcMetaData.EndDate == DateTime.MinValue)
            {
                txcMetaData.EndDate = DateTime.MaxValue;
            }

            return txcMetaData;
        }

        /// <summary>
        /// A Mode value is used on its own; otherwise, a VehicleType block must contain both a
        /// VehicleTypeCode and a Description to add an entry. A file with neither yields an empty
        /// dictionary.
        /// </summary>
        private Dictionary<string, string> GetTxcVehicleModeInSingleTxcFile(string txcText)
        {
            var returnVehiclesMode = new Dictionary<string, string>();
            if (TryGetNodeValue("Mode", txcText, out var vehicleType))
            {
                returnVehiclesMode.Add(vehicleType.ToLower(), vehicleType);
                return returnVehiclesMode;
            }

            if (TryGetNodeValue("VehicleType", txcText, out var vehicleTypeNode) &&
                TryGetNodeValue("VehicleTypeCode", vehicleTypeNode, out var vehicleTypeCode) &&
                TryGetNodeValue("Description", vehicleTypeNode, out var description))
            {
                returnVehiclesMode.Add(vehicleTypeCode.ToLower(), description);
            }

            return returnVehiclesMode;
        }

        private (DateTime?, DateTime?) GetOperationPeriodDates(string txcText)
        {
            DateTime? operationPeriodStartDate = null;
            DateTime? operationPeriodEndDate = null;

            // StartDate and EndDate are searched for only inside the first OperatingPeriod block;
            // either can be missing, and a missing one stays null.
            if (TryGetNodeValue("OperatingPeriod", txcText, out var operationPeriodOnTxc))
            {
                if (TryGetNodeValue("StartDate", operationPeriodOnTxc, out var operationPeriodStartDateOnTxc))
                {
                    operationPeriodStartDate = DateTime.Parse(operationPeriodStartDateOnTxc);
                }

                if (TryGetNodeValue("EndDate", operationPeriodOnTxc, out var operationPeriodEndDateOnTxc))
                {
                    operationPeriodEndDate = DateTime.Parse(operationPeriodEndDateOnTxc);
                }
            }

            return (operationPeriodStartDate, operationPeriodEndDate);
        }

        #region Regex Helper
        /// <summary>
        /// The tag must appear exactly as written, with no attributes or namespace prefix, and the
        /// lazy capture stops at the first closing tag.
        /// </summary>
        private static Regex GetContentFromSpecificXmlNode(string node) =>
            new Regex($"<{node}>([\\s\\S]*?)</{node}>");
        
        /// <summary>
        /// Returns the captured text of the first match only, or false with an empty string when
        /// there is no match.
        /// </summary>
        private bool TryGetNodeValue(string xmlNode, string content, out string xmlNodeContent)
        {
            xmlNodeContent = string.Empty;
            var matches = _regexXmlNodeSearch[xmlNode].Matches(content);
            if (matches.Count <= 0)
            {
                return false;
            }
            xmlNodeContent = matches[0].Groups[1].Value;
            return true;
        }

        private string GetSchemaVersion(string xmlContent)
        {
            var matches = _regexXmlNodeSearch["SchemaVersion"].Matches(xmlContent);
            return matches.Count <= 0 ? string.Empty : matches[0].Groups[1].Value;
        }

        #endregion
    }
}
