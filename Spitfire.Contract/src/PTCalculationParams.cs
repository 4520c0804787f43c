/*
 * Parameters for a public-transport calculation: the network with its derived metadata, penalties,
 * the time window, and limits on stops, connections and interchanges. Setting Network rebuilds the
 * metadata, and both are left out of XML serialisation.
 */
using System;
using System.Linq;
using Privora.IO.Contract.CIF.Lite;
using Spitfire.Contract;
using PointMap.Geometry;
using System.Xml.Serialization;

namespace Spitfire.Contract
{
    /// <summary>
    /// The parameters used in PT Calculation.
    /// </summary>
    [Serializable]
    public class PTCalculationParams: BaseCalculationParams
    {
        private PTNetwork _ptNetwork;
        [XmlIgnore]
        public PTNetwork Network
        {
            get => _ptNetwork;
            set
            {
                _ptNetwork = value;
                PtNetworkMetaData = new PtNetworkMetaData(_ptNetwork);
            }
        }

        [XmlIgnore]
        public PtNetworkMetaData PtNetworkMetaData;
        
        private int _inVehicleInterchangePenalty = 5;
        public int InVehicleInterchangePenalty
        {
            // Reading never returns less than 1, so a stored 0 or negative value reads as 1.
            get => Math.Max(_inVehicleInterchangePenalty,1); 
            set => _inVehicleInterchangePenalty = value;
        }

        private int _stopHoppingPenalty = 5;
        public int StopHoppingPenalty
        {
            get => _stopHoppingPenalty;
            set
            {
                // Values below 1 throw. InVehicleInterchangePenalty instead accepts such values
                // and clamps them on read.
                if (value < 1)
                {
                    throw new ArgumentOutOfRangeException("StopHoppingPenalty must be greater that 1.");
                }

                _stopHoppingPenalty = value;
            }
        }

        public int DepartureTimeInSecond;
        public int ArrivalTimeInSecond;
        public int OriginToStopTimeSampling = 3;
        public bool UseRoadNetworkForInternalInterchange = true;
        public bool CalculateEnhancedOutput;
        public int StopHoppingCorrectness = 1;

        /// <summary>
        /// Returns the smaller of TimeCatchment and the window in whole minutes. For example,
        /// departure 28800 and arrival 36000 give 120, so a TimeCatchment of 90 yields 90. A window
        /// shorter than 60 seconds gives 0.
        /// </summary>
        public override int MaxJourneyCost => Math.Min(TimeCatchment, (ArrivalTimeInSecond - DepartureTimeInSecond) / 60);
        public int MaxInternalConnectionDistance = 500;
        public int MaxNumberOfFirstStops = int.MaxValue;
        public int MaxConnectionDistanceToFirstStopInPTRoadWhenWeAreInRoad = 800;
        public bool IncludeWalkOnlyInPathReport { get; set; }
        public int MaxNumberOfInterchanges = -1;
        public int BusItemsPerBus = 1;

        public PTCalculationParams()
        {
            CsvResultFormat = CsvResultFormat.Normal;
        }
    }
}
