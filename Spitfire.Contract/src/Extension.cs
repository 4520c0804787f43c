/*
 * Post-processes calculation data. It converts feature speeds, rounds and converts result totals,
 * builds cumulative costs along a route and trims each origin's results to its nearest
 * destinations. ConvertSpeedsFromKmHtoMs and the two result formatters change the given objects in
 * place. FormatRoute changes its items and returns a newly sorted list.
 * LimitByMaxNumberOfDestination may return a new sequence, so callers must use the returned
 * values.
 */
using Privora.IO.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Spitfire.Contract
{
    [Serializable()]
    public static class Extension
    {
        public static PrivoraFeature ConvertSpeedsFromKmHtoMs(this PrivoraFeature feature)
        {
            // Divides every speed field in place, so 36 km/h becomes 10 m/s, and calling it twice
            // on the same feature divides again.
            feature.CarSpeed /= 3.6;
            feature.ReverseCarSpeed /= 3.6;
            feature.Car2 /= 3.6;
            feature.RevCar2 /= 3.6;
            feature.Car3 /= 3.6;
            feature.RevCar3 /= 3.6;
            feature.Car4 /= 3.6;
            feature.RevCar4 /= 3.6;
            feature.Car5 /= 3.6;
            feature.RevCar5 /= 3.6;
            feature.Car6 /= 3.6;
            feature.RevCar6 /= 3.6;
            feature.CycleSpeed /= 3.6;
            feature.ReverseCycleSpeed /= 3.6;
            feature.WalkSpeed /= 3.6;
            feature.ReverseWalkSpeed /= 3.6;
            return feature;
        }


        /// <summary>
        /// Format result
        /// </summary>
        /// <param name="result"></param>
        /// <param name="ignoreValue"></param>
        public static void PTDirectToCsvFormatResult(this Result result, int ignoreValue)
        {
            // Unlike FormatResult, this keeps the time unit and only rounds, e.g. 12.3456 becomes
            // 12.35. Totals at or above float.MaxValue become ignoreValue.
            result.TotalJourneyTime =
                result.TotalJourneyTime >= float.MaxValue
                    ? ignoreValue
                    : (float)Math.Round(result.TotalJourneyTime, 2);
            result.TotalJourneyDistance =
                result.TotalJourneyDistance >= float.MaxValue
                    ? ignoreValue
                    : (float)Math.Round(result.TotalJourneyDistance, 2);
        }

        public static void FormatResult(this Result result, int ignoreValue)
        {
            // Totals at or above float.MaxValue, or already equal to ignoreValue, become
            // ignoreValue, which keeps a second call stable for them. Other times go from seconds
            // to minutes, e.g. 754 becomes 12.57.
            result.TotalJourneyTime =
                result.TotalJourneyTime < float.MaxValue && result.TotalJourneyTime != ignoreValue
                    ? (float)Math.Round(result.TotalJourneyTime / 60, 2)
                    : //convert to minutes and round to 2 digit
                    ignoreValue;
            result.TotalJourneyDistance =
                result.TotalJourneyDistance < float.MaxValue && result.TotalJourneyDistance != ignoreValue
                    ? (float)Math.Round(result.TotalJourneyDistance, 2)
                    : ignoreValue;
        }

        /// <summary>
        /// Correct value of segments
        /// </summary>
        /// <param name="route"></param>
        /// <returns></returns>
        public static IList<MDRouteItem> FormatRoute(this IList<MDRouteItem> route, bool isTimeBase,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            double cumulative = 0;

            // Sorting by Row builds a new list, so the caller must use the returned list to get
            // the ordered route.
            route = route.OrderBy(r => r.Row).ToList();

            route.ForeachWithCancellation(r =>
            {
                r.Cost = isTimeBase ? r.Cost / 60 : r.Cost;
                // The cumulative cost is the sum of the unrounded earlier costs and is set before
                // this item's cost is added. The first item therefore gets 0 and rounding errors
                // don't build up. For example, 120 s and 90 s give costs 2 and 1.5 with cumulative
                // 0 and 2.
                r.CumulativeCost = cumulative;
                cumulative += r.Cost;

                //Round cost and speed to 2 decimal
                r.Cost = Math.Round(r.Cost, 2);
                r.Speed = Math.Round(r.Speed, 2);
                r.CumulativeCost = Math.Round(r.CumulativeCost, 2);
            }, cancellationToken);

            return route;
        }


        /// <summary>
        /// Limit distance and journeyes time by rank
        /// </summary>
        /// <param name="results"></param>
        /// <param name="isTimeBase"></param>
        /// <param name="maxNumberOfDestinationPerOrigin"></param>
        /// <returns></returns>
        public static IEnumerable<Result> LimitByMaxNumberOfDestination(this IEnumerable<Result> results, bool isTimeBase, int maxNumberOfDestinationPerOrigin,int destinaionCount,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // No trimming is needed when there is no limit or the limit covers every destination,
            // so the input is returned unchanged.
            if (maxNumberOfDestinationPerOrigin == int.MaxValue || maxNumberOfDestinationPerOrigin >= destinaionCount)
                return results;
            try
            {
                // For each origin, keeps the N rows with the smallest time or distance. OrderBy is
                // stable, so ties keep input order. For example, N=2 with times 5, 3 and 9 keeps 3
                // and 5.
                return results.GroupBy(row => row.OriginId).SelectMany(g =>
                g.OrderBy(row => isTimeBase ? row.TotalJourneyTime : row.TotalJourneyDistance)
                .Take(maxNumberOfDestinationPerOrigin));
            }//machines consume memory with large path
            catch (OutOfMemoryException)
            {
                var rs = new List<Result>();
                // This fallback scans the whole input once per distinct origin, collecting each
                // origin's first N rows into one list.
                results.Select(row => row.OriginId).Distinct().ForeachWithCancellation(originId =>
                {
                    rs.AddRange(results.Where(row => row.OriginId == originId).OrderBy(row => isTimeBase ? row.TotalJourneyTime : row.TotalJourneyDistance)
                        .Take(maxNumberOfDestinationPerOrigin));
                }, cancellationToken);
                return rs;
            }
        }
    }
}
