/*
 * Assigns integer-keyed token lists to shared patterns and records which list maps to which
 * pattern. Find collapses lists with the same joined text into groups, each represented by its
 * lowest id. In Exact mode each group's list becomes its own pattern. Otherwise one representative
 * per group goes to CreatePattern or UseMembersAsPattern, which merge lists into growing patterns,
 * and the other ids of each group then follow their representative.
 */
using PointMap.PatternFinder;
using System.Collections.Generic;
using System.Linq;

namespace PointMap.Service.PatternFinder
{
    public class ListPatternFinder
    {
        public PatternFinderResult Find(Dictionary<int, List<string>> lists, TypeOfPatternFinder type = TypeOfPatternFinder.CreatePattern)
        {
            var results = new PatternFinderResult();
            // Elements are joined with no separator for grouping; List is the entry of the group's
            // lowest id.
            var groups = lists
                .GroupBy(j => string.Join(string.Empty, j.Value), g => g, (key, g) => new
                {
                    Id    = g.Min(l => l.Key),
                    List  = lists.First(l => l.Key == g.Min(ll => ll.Key)),
                    MappedIds = g.Select(jg => jg.Key)
                }).ToArray();

            var tempPatterns = groups.ToDictionary(g => g.Id, g => g.List.Value);
            switch (type)
            {
                case TypeOfPatternFinder.Exact:
                    results.Patterns = groups.ToDictionary(g => g.Id, g => g.List.Value);
                    foreach (var pattern in results.Patterns)
                    {
                        foreach (var list in lists.Where(list => pattern.Value.Count == list.Value.Count))
                        {
                            // A list maps only if every element matches its pattern by position.
                            if (!list.Value.Where((t, i) => pattern.Value[i] != t).Any())
                            {
                                results.ListToPatternMapper.Add(list.Key, pattern.Key);
                            }
                        }
                    }
                    break;
                case TypeOfPatternFinder.CreatePattern:
                case TypeOfPatternFinder.UseMembersAsPattern:
                    results = type == TypeOfPatternFinder.CreatePattern ? CreatePattern(tempPatterns) : UseMembersAsPattern(tempPatterns);

                    // Both helpers only saw one representative per group, so the other ids of
                    // each group are mapped to its pattern here.
                    foreach (var group in groups.Where(g => g.MappedIds.Count() > 1))
                    {
                        // Present because both helpers map every key of tempPatterns, and those
                        // keys are exactly the group ids.
                        var patterId = results.ListToPatternMapper[group.Id];
                        group.MappedIds.Where(id => id != group.Id).ToList().ForEach(id => results.ListToPatternMapper.Add(id, patterId));
                    }

                    break;
            }

            return results;
        }

        #region private PatternFinder helpers

        /// <summary>
        /// Pattern keys run 1, 2, 3, and so on. Each list joins the first pattern, in dictionary
        /// order, that CreatePatternMatcher can merge it with, and the merged result replaces that
        /// pattern; a list no pattern accepts starts a new one.
        /// </summary>
        private static PatternFinderResult CreatePattern(Dictionary<int, List<string>> lists)
        {
            var results = new PatternFinderResult();
            int key = 0;
            foreach (var list in lists)
            {
                bool found = false;
                foreach (var pattern in results.Patterns)
                {
                    var newPattern = new CreatePatternMatcher(pattern.Value, list.Value).Calc();
                    if (newPattern.Count != 0)
                    {
                        results.Patterns[pattern.Key] = newPattern;
                        results.ListToPatternMapper.Add(list.Key, pattern.Key);
                        found = true;
                        // Leaving at once also stops enumeration over the dictionary just written
                        // to.
                        break;
                    }
                }

                if (!found)
                {
                    results.Patterns.Add(++key, list.Value);
                    results.ListToPatternMapper.Add(list.Key, key);
                }
            }
            return results;
        }

        private static PatternFinderResult UseMembersAsPattern(Dictionary<int, List<string>> lists)
        {
            var results = new PatternFinderResult();
            int key = 0;
            // Longest lists come first, so a pattern is never shorter than a list tested against
            // it and is kept as is when the list is an in-order subsequence of it.
            foreach (var list in lists.OrderByDescending(l => l.Value.Count))
            {
                bool found = false;
                foreach (var pattern in results.Patterns)
                {
                    var newPattern = new UseMembersAsPatternMatcher(pattern.Value, list.Value).Calc();
                    if(newPattern.Any())
                    {
                        results.Patterns[pattern.Key] = newPattern;
                        results.ListToPatternMapper.Add(list.Key, pattern.Key);
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    results.Patterns.Add(++key, list.Value);
                    results.ListToPatternMapper.Add(list.Key, key);
                }
            }
            return results;
        }

        #endregion private PatternFinder helpers
    }
}
