/*
 * Holds, as one immutable value, walk times keyed by two ints, origin and target ID ranges as
 * (min, max) pairs, and two int-to-int lookups for origins and destinations.
 */
using System.Collections.Generic;

namespace Spitfire.Engine.PublicTransportV2
{
    /// <summary>
    /// Readonly fields cannot be reassigned, but the dictionaries they reference stay mutable and
    /// are shared by every copy of the struct.
    /// </summary>
    public readonly struct AugmentedStops
    {
        public readonly Dictionary<int, Dictionary<int, float>> AugmentedWalkTimes;
        public readonly (int min, int max) OriginIDRange;
        public readonly (int min, int max) TargetIDRange;
        public readonly Dictionary<int, int> OriginToStopsTranslator;
        public readonly Dictionary<int, int> DestinationsToStopsTranslator;

        public AugmentedStops(Dictionary<int, Dictionary<int, float>> walkTimes,
            (int, int) originIDRange,
            (int, int) targetIDRange,
            Dictionary<int, int> originToStopsTranslator,
            Dictionary<int, int> destinationsToStopsTranslator)
        {
            AugmentedWalkTimes = walkTimes;
            OriginIDRange = originIDRange;
            TargetIDRange = targetIDRange;
            OriginToStopsTranslator = originToStopsTranslator;
            DestinationsToStopsTranslator = destinationsToStopsTranslator;
        }
    }
}
