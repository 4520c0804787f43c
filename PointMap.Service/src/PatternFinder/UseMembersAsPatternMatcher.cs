/*
 * Greedily checks whether W2 appears in W1 in order, gaps allowed, and returns W1 itself if it
 * does and a new empty list if not; an empty W2 always matches, and [a,b,c] accepts [a,c].
 */
using System.Collections.Generic;

namespace PointMap.Service.PatternFinder
{
    public class UseMembersAsPatternMatcher : PatternMatcher
    {
        public UseMembersAsPatternMatcher(List<string> w1, List<string> w2) : base(w1, w2)
        {
        }

        public override List<string> Calc()
        {
            var j = 0;
            for (var i = 0; i < W1.Count && j< W2.Count; i++)
            {
                if (W1[i] == W2[j])
                {
                    j++;
                }
            }

            if (j != W2.Count)
                return new List<string>();
            
            return W1;
        }
    }
}
