/*
 * Summarises one origin-destination path as its interchange count, time spent on each journey mode
 * and total waiting time. CreateFromODPathItem derives these figures from the path's
 * public-transport route items. The two constructors and GetIgnore build them directly from given
 * numbers, and GetIgnore fills every figure with one placeholder value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Spitfire.Contract.Model.Raptor;
using Spitfire.Contract;

namespace Spitfire.Contract
{
    public class EnhancedOutput
    {
        public int NumberOfInterchanges { get; set; }
        public Dictionary<JourneyType, double> TimeSpentOnMode { get; set; }
        public double TotalWaitingTime { get; set; }
        public EnhancedOutput(int numberOfInterchanges, Dictionary<JourneyType, double> timeSpentOnMode, double totalWaitingTime)
        {
            NumberOfInterchanges = numberOfInterchanges;
            TimeSpentOnMode = timeSpentOnMode;
            TotalWaitingTime = totalWaitingTime;
        }

        public EnhancedOutput(int numberOfInterchanges, double walkTime, double totalWaitingTime)
        {
            NumberOfInterchanges = numberOfInterchanges;
            TimeSpentOnMode = new Dictionary<JourneyType, double> { { JourneyType.Walk, walkTime } };
            TotalWaitingTime = totalWaitingTime;
        }

        /// <summary>
        /// Uses the walk-only constructor, so the mode dictionary holds just Walk, set to the same
        /// value as the interchange count and the waiting time.
        /// </summary>
        public static EnhancedOutput GetIgnore(int ignoreValue)
        {
            return new EnhancedOutput(ignoreValue, (double)ignoreValue, ignoreValue);
        }

        /// <summary>
        /// Returns null when the route is missing or empty, so callers must handle a null result.
        /// </summary>
        public static EnhancedOutput CreateFromODPathItem(ODPathItem odPathItem, CancellationToken cancellationToken = default)
        {
            if (odPathItem.PtRoute == null || odPathItem.PtRoute.Count == 0)
            {
                return null;
            }

            var noOfInt = 0;
            // Every mode that appears in the route starts at zero, so the += below never meets a
            // missing key.
            var exMode = odPathItem.PtRoute.Select(r => r.JourneyType).Distinct().ToDictionary(journeyType => journeyType, journeyType => 0.0);

            for (var i = 1; i < odPathItem.PtRoute.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var item = odPathItem.PtRoute[i];
                var previousItem = odPathItem.PtRoute[i - 1];
                // Items with a non-positive TripHeaderId are skipped: they neither add ride time
                // nor count as a trip change.
                if (item.TripHeaderId > 0)
                {
                    if (item.TripHeaderId == previousItem.TripHeaderId)
                    {
                        // Ride time between consecutive items of the same trip is credited to the
                        // earlier item's mode, taken from the difference in cumulative time.
                        exMode[previousItem.JourneyType] += item.Cumulativetime - previousItem.Cumulativetime;
                    }
                    else
                    {
                        noOfInt++;
                    }
                }
            }

            // Walk time comes from the path total. It replaces anything accumulated for Walk
            // above, and adds the key if no Walk item appeared.
            exMode[JourneyType.Walk] = System.Math.Round(odPathItem.TotalWalkTime, 2);

            // Boarding the first vehicle also counts as a trip change, so one is taken off. For
            // example, trip ids 0, 7, 7, 9 give changes at 7 and 9, which is one interchange.
            if (noOfInt > 0)
            {
                noOfInt--;
            }
            
            return new EnhancedOutput(noOfInt, exMode, System.Math.Round(odPathItem.TotalWaitTime, 2));
        }
    }
}
