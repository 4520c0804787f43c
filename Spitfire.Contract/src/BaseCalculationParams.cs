/*
 * Holds the settings for one accessibility calculation: origins, destinations, travel mode,
 * speeds, limits and CSV output options. Several properties derive their value from others.
 * AccessibilityType sets SpeedColumn. CsvResultFormat changes what the destination limit returns,
 * and AccessibilityType changes the catchment variance. The setters of those two limits ignore
 * values below 1 and keep the previous value.
 */
using System;
using System.Collections.Generic;
using PointMap.Geometry;
using Privora.IO.Contract.CIF.Lite;
using System.Xml.Serialization;

namespace Spitfire.Contract
{
    [Serializable()]
    public abstract class BaseCalculationParams
    {
        private AccessibilityType _accessibilityType;
        [XmlIgnore]
        public Dictionary<string,PrivoraFeature> Features;

        private int _maxNumberOfDestinationPerOrigin = int.MaxValue;
        private int _destinationCatchmentVariance = 5;
        /// <summary>
        /// Leaves two processors free when there are more than two, so 8 processors give 6 and 2 or
        /// fewer give 1.
        /// </summary>
        private int _maxConcurrentProccess = Environment.ProcessorCount <= 2 ? 1 : Environment.ProcessorCount - 2;

        public AccessibilityType AccessibilityType
        {
            get => _accessibilityType;
            // Setting the mode overwrites SpeedColumn, so a custom SpeedColumn must be assigned
            // after AccessibilityType or it is lost. Every mode other than walk and cycle uses the
            // car column.
            set
            {
                _accessibilityType = value;
                switch (value)
                {
                    case AccessibilityType.WalkOnly:
                        SpeedColumn = SpeedColumn.Walk;
                        break;
                    case AccessibilityType.CycleOnly:
                        SpeedColumn = SpeedColumn.Cycle;
                        break;
                    default:
                        SpeedColumn = SpeedColumn.Car;
                        break;
                }
            }
        }

        /// <summary>
        /// Like Features, this is skipped by XML serialization, so after an XML round trip it is an
        /// empty dictionary and Features is null.
        /// </summary>
        [XmlIgnore]
        public Dictionary<int, HashSet<int>> ODMatching = new Dictionary<int, HashSet<int>>();

        public List<PrivoraPoint> Origins;

        public List<PrivoraPoint> Destinations;

        public int MaxNumberOfDestinationPerOrigin
        {
            // The Veltetro format always reports every destination, whatever limit was set.
            get => CsvResultFormat != CsvResultFormat.Veltetro ? _maxNumberOfDestinationPerOrigin : int.MaxValue;
            set
            {
                // A value below 1 is dropped silently and the previous limit stays.
                if (value < 1)
                    return;
                _maxNumberOfDestinationPerOrigin = value;
            }
        }

        public int DestinationCatchmentVariance
        {
            // Reads the stored field, so the Veltetro override does not apply here. A limit of 1
            // forces variance 1 for non-PT types.
            get => _maxNumberOfDestinationPerOrigin == 1 && AccessibilityType != AccessibilityType.PTOnly &&
                   AccessibilityType != AccessibilityType.PTRoad
                ? 1
                : _destinationCatchmentVariance;
            set
            {
                if (value < 1)
                    return;
                _destinationCatchmentVariance = value;
            }
        }

        public virtual int MaxJourneyCost => int.MaxValue;

        public SpeedColumn SpeedColumn;

        [XmlIgnore]
        public Dictionary<SpeedUnits,double> MsSpeedConverter = new Dictionary<SpeedUnits,double> { {SpeedUnits.ms, 1},{SpeedUnits.kmH, 3.6},{SpeedUnits.mps, 2.236936} };

        public double WalkVarianceWhenNotOnNetwork = 1.2;

        public double WalkSpeed = 1.33; //1.33 m/s

        public CalculationDirection CalculationDirection = CalculationDirection.Outbound;

        public double MaxODCrowFliesDistance = double.MaxValue;

        public int IgnoreValue = 10000000;

        public bool SaveDijkstra;

        public bool NormalizeRoads;

        public int MaxNumberOfODPairsOnPathReport = 50;

        public int MaxConcurrentProccess
        {
            // The value is clamped, so a setting of zero or a negative number still yields one
            // worker.
            get => Math.Max(1, _maxConcurrentProccess);
            set => _maxConcurrentProccess = value;
        }

        public SpeedUnits SpeedUnit;

        public int TimeCatchment = int.MaxValue;

        public bool ReturnAccessibleResultOnly;

        public bool SaveAsCSVOnly;

        public string SaveAsCSVPath { get; set; }

        public int SaveAsCSVBulkSize = 10000;

        public virtual CsvResultFormat CsvResultFormat { get; set; }

        public int MaxExternalConnectionDistance = 800;
        public bool UseSpecificODMatching { get; set; }
    }
}
