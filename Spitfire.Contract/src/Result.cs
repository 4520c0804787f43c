/*
 * Per origin–destination result types. Result holds ids, distance, time, match id and a
 * direct-walk flag, with time and distance starting at float.MaxValue, the value the CSV counter
 * treats as not reached. PTResult adds walk time, route and enhanced output and starts with
 * IsDirectWalk false. MDResult adds a road route and link ids.
 */
using PointMap.Extensions;
using System;

#region Imports

using System.Collections.Generic;
using System.Linq;

#endregion

namespace Spitfire.Contract
{
    [Serializable]
    public class Result
    {
        [CSVIgnore]
        public bool SavePath { get; set; }

        [CSVIgnore]
        public JourneyBreakDown JourneyBreakDown { get; set; }

        public int OriginId { get; set; }

        public int DestinationId { get; set; }

        public float TotalJourneyDistance { get; set; }

        public float TotalJourneyTime { get; set; }

        public bool IsDirectWalk { get; set; }

        public string MatchId { get; set; }

        public Result()
        {
            TotalJourneyTime = float.MaxValue;
            TotalJourneyDistance = float.MaxValue;
            IsDirectWalk = true;
        }
    }

    [Serializable]
    public class PTResult : Result
    {
        [CSVIgnore]
        public double TotalWalkTime { get; set; }

        [CSVIgnore]
        public bool IsCalculated { get; set; }

        [CSVIgnore]
        public IList<PTRouteItem> Route { get; set; }

        [CSVIgnore]
        public EnhancedOutput EnhancedOutput { get; set; }

        public string JourneyTimeCsvString => EnhancedOutputToCsvString();

        /// <summary>
        /// EnhancedOutput must be set. Each mode except None goes to index value minus 1, so enum
        /// values must start at None = 0 and run without gaps. Modes missing from the dictionary
        /// print as 0.00. Example: walk 1.5 and bus 2.25 give values like 1.50","0.00","2.25, with
        /// quotes only between values.
        /// </summary>
        private string EnhancedOutputToCsvString()
        {
            var timeSpentOnModes = new double[Enum.GetValues(typeof(JourneyType)).Length - 1]; //-1 to discard None which needs to be 0 index
            foreach(var item in EnhancedOutput.TimeSpentOnMode)
            {
                if (item.Key == JourneyType.None)
                    continue;
                timeSpentOnModes[(int)item.Key - 1] = item.Value;
            }
            return string.Join("\",\"", timeSpentOnModes.Select(x => $"{x:F2}"));
        }

        /// <summary>
        /// Overrides the base default so public transport results start as not direct walk and not
        /// yet calculated.
        /// </summary>
        public PTResult()
        {
            IsCalculated = false;
            IsDirectWalk = false;
        }
    }
    
    [Serializable]
    public class MDResult : Result
    {
        public IList<MDRouteItem> Route { get; set; }
        public List<string> Toids { get; set; }
    }
}
