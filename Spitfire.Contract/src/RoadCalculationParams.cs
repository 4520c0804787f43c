/*
 * Parameters for a road calculation: the conflict checker, the calculation type and the distance
 * catchment, plus flags derived from base settings. MaxJourneyCost uses distance or time depending
 * on the calculation type.
 */
using System;
using Privora.IO.Contract.CIF.Lite;
using Spitfire.Contract;
using PointMap.Geometry;
using System.Xml.Serialization;

namespace Spitfire.Contract
{
    /// <summary>
    /// The parameters used in Road Calculation.
    /// </summary>
    [Serializable]
    public class RoadCalculationParams: BaseCalculationParams
    {
        [XmlIgnore]
        public RoadConflictChecker ConflictChecker;
        public bool IsWalkBaseRouting => AccessibilityType == AccessibilityType.WalkOnly
                                         || AccessibilityType == AccessibilityType.CycleOnly;

        public bool JustFindBestDestination => MaxNumberOfDestinationPerOrigin == 1;
        public bool ReturnRoadToids { get; set; }
        public CalculationType CalculationType = CalculationType.FastestPath;
        public int DistanceCatchment = int.MaxValue;

        public override int MaxJourneyCost
        {
            get
            {
                switch (CalculationType)
                {
                    case CalculationType.Range:
                        return DistanceCatchment;
                    default:
                        // TimeCatchment is multiplied by 60, so 15 becomes 900. int.MaxValue is
                        // passed through unchanged so the product cannot overflow.
                        return TimeCatchment == int.MaxValue ? int.MaxValue : TimeCatchment * 60;
                }
            }
        }

        /// <summary>
        /// Fixed to Normal regardless of any base setting.
        /// </summary>
        public override CsvResultFormat CsvResultFormat => CsvResultFormat.Normal;
    }
}
