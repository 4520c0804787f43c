/*
 * Maps each trip header id to its usage count. Only paths whose BreakDown is None, or one of its
 * aliases, add to the counts.
 */
using System.Collections.Generic;
using System.Linq;

namespace Spitfire.Contract.Model.Raptor
{
    public class NumberOfUsagesOfServices : Dictionary<int, int>
    {
        internal void UpdateServiceUsage(ExtendedODPathItem path)
        {
            if (path.BreakDown != JourneyBreakDown.None)
                return;

            // Each leg counts on its own, so a path that rides trip 7 on two legs raises that
            // count by 2.
            foreach (var id in path.JourneyLegs.Where(x => x.TripHeaderID.HasValue).Select(x => x.TripHeaderID.Value))
            {
                if (this.TryGetValue(id, out var existingValue))
                    this[id] = existingValue + 1;
                else
                {
                    this.Add(id, 1);
                }
            }
        }
    }
}
