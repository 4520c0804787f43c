/*
 * Merges two token lists into one pattern that keeps both in order, or returns an empty list when
 * they can't be merged. Calc fills an edit table where only inserts and deletes cost anything and
 * equal tokens match for free. It walks the table back from the end to collect matched pairs and
 * W2 insertions. Leftover tokens are checked, and W2's unmatched tokens are inserted into a copy
 * of W1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PointMap.Service.PatternFinder
{
    public class CreatePatternMatcher : PatternMatcher
    {
        public CreatePatternMatcher(List<string> w1, List<string> w2) : base(w1, w2)
        {
        }

        public override List<string> Calc()
        {
            int n = W1.Count;
            int m = W2.Count;

            int[,] distances = new int[n + 1, m + 1];
            // Step codes: 1 from the left (take a W2 token), 2 from above (skip a W1 token), 3
            // diagonal (match); the borders lead straight back to the origin.
            int[,] min = new int[n + 1, m + 1];

            for (int i = 0; i <= n; i++)
            {
                distances[i, 0] = i;
                min[i, 0] = 2;
            }

            for (int j = 0; j <= m; j++)
            {
                distances[0, j] = j;
                min[0, j] = 1;
            }

            min[0, 0] = 3;
            for (int i = 1; i <= n; i++)
            {
                for (int j = 1; j <= m; j++)
                {
                    int c1 = distances[i, j - 1] + 1;
                    int c2 = distances[i - 1, j] + 1;
                    // 5000 exceeds any insert/delete path cost while the combined length stays
                    // below it, so unequal tokens are never paired.
                    int c3 = W1[i - 1] == W2[j - 1] ? distances[i - 1, j - 1] : 5000;
                    var minCandM = Min3(c1, c2, c3);
                    distances[i, j] = minCandM.Key;
                    min[i, j] = minCandM.Value;
                }
            }

            List<KeyValuePair<int, int>> deletedIndices = new List<KeyValuePair<int, int>>();
            List<Tuple<int, int, int>> addedChar = new List<Tuple<int, int, int>>();
            var ii = n;
            var jj = m;
            addedChar.Add(new Tuple<int, int, int>(ii, jj, min[ii, jj]));

            for (int l = m + n; l > 0; l--)
            {
                switch (min[ii, jj])
                {
                    case 1:
                        jj -= 1;
                        break;
                    case 2:
                        ii -= 1;
                        break;
                    case 3:
                        ii -= 1;
                        jj -= 1;
                        if (ii >= 0 && jj >= 0)
                            deletedIndices.Add(new KeyValuePair<int, int>(ii, jj));
                        break;
                }
                if (ii < 0 || jj < 0) break;
                addedChar.Add(new Tuple<int, int, int>(ii, jj, min[ii, jj]));
            }

            var w1Clone = new List<string>();
            w1Clone.AddRange(W1);
            var w2Clone = new List<string>();
            w2Clone.AddRange(W2);
            // Pairs arrive from the end toward the start, so each removal is at a lower index and
            // the indices still to be removed stay valid.
            for (int i = 0; i < deletedIndices.Count; i++)
            {
                w1Clone.RemoveAt(deletedIndices[i].Key);
                w2Clone.RemoveAt(deletedIndices[i].Value);
            }

            bool hasCommon = false;
            for (int i = 0; i < w1Clone.Count; i++)
            {
                for (int j = 0; j < w2Clone.Count; j++)
                {
                    if (w1Clone[i] == w2Clone[j])
                    {
                        hasCommon = true;
                        break;
                    }
                }

                if (hasCommon) break;
            }

            // A token unmatched in both lists is one they order differently, as in [a,b] and
            // [b,a], so no pattern covers both.
            if (hasCommon)
                return new List<string>();

            List<string> pattern = new List<string>(W1);
            // Left steps insert W2[j-1] at W1 position i, handled end first so positions still to
            // come don't shift; W1=[a,b] with W2=[a,c,b] inserts c at 1, giving [a,c,b].
            for (int i = 0; i < addedChar.Count; i++)
            {
                if (addedChar[i].Item3 == 1)
                {
                    pattern.Insert(addedChar[i].Item1, W2[addedChar[i].Item2 - 1]);
                }
            }

            // W1 indices of matched tokens, highest first.
            MatchedIndices = new List<int>(deletedIndices.Select(pair => pair.Key));
            return pattern;
        }
    }
}
