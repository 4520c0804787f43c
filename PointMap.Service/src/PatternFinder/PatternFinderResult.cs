using System.Collections.Generic;

namespace PointMap.Service.PatternFinder
{
    /// <summary>
    /// Patterns by pattern id, and for each list id the pattern id it belongs to.
    /// </summary>
    public class PatternFinderResult
    {
        public Dictionary<int, List<string>> Patterns { get; set; } = new Dictionary<int, List<string>>();

        public Dictionary<int, int> ListToPatternMapper { get; set; } = new Dictionary<int, int>();
    }
}
