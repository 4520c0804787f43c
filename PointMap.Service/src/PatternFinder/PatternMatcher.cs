/*
 * Base for matchers that compare pattern W1 with list W2 and return the resulting pattern, or an
 * empty list when they don't fit.
 */
using System.Collections.Generic;

namespace PointMap.Service.PatternFinder
{
    public abstract class PatternMatcher
    {
        /// <summary>
        /// Stays null unless a subclass's Calc assigns it.
        /// </summary>
        public List<int> MatchedIndices { get; protected set; }

        protected readonly List<string> W1;
        protected readonly List<string> W2;

        protected PatternMatcher(List<string> w1, List<string> w2)
        {
            W1 = w1;
            W2 = w2;
        }

        public abstract List<string> Calc();

        /// <summary>
        /// Returns the smallest cost with code 1, 2 or 3 for c1, c2 or c3; ties favour c1, then c2,
        /// so (2,2,0) gives (0,3) and (1,1,5) gives (1,1).
        /// </summary>
        protected KeyValuePair<int, int> Min3(int c1, int c2, int c3)
        {
            KeyValuePair<int, int> result;
            if (c1<=c2)
            {
                result = c1 <= c3 ? new KeyValuePair<int, int>(c1, 1) : new KeyValuePair<int, int>(c3, 3);
            }
            else
            {
                result = c2 <= c3 ? new KeyValuePair<int, int>(c2, 2) : new KeyValuePair<int, int>(c3, 3);
            }

            return result;
        }
    }
}
