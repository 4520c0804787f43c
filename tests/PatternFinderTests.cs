using System.Collections.Generic;
using System.Linq;
using PointMap.PatternFinder;
using PointMap.Service.PatternFinder;
using Xunit;

namespace GARLELIO.Tests
{
    public class PatternFinderTests
    {
        /// <summary>
        /// Keys are 1-based in argument order and each list is its comma-separated stops, so the
        /// second argument "a,c" is list 2 with stops a and c.
        /// </summary>
        private static Dictionary<int, List<string>> Lists(params string[] lists) =>
            lists.Select((l, i) => (l, i)).ToDictionary(x => x.i + 1, x => x.l.Split(',').ToList());

        [Fact]
        public void ExactGroupsOnlyIdenticalLists()
        {
            var result = new ListPatternFinder().Find(Lists("a,b,c", "a,c", "a,b,c"), TypeOfPatternFinder.Exact);

            Assert.Equal(2, result.Patterns.Count);
            Assert.Equal(result.ListToPatternMapper[1], result.ListToPatternMapper[3]);
            Assert.NotEqual(result.ListToPatternMapper[1], result.ListToPatternMapper[2]);
        }

        [Fact]
        public void CreatePatternMergesListsThatShareStopsInOrder()
        {
            var result = new ListPatternFinder().Find(Lists("a,b,c", "a,d,c", "a,b,c"), TypeOfPatternFinder.CreatePattern);

            var pattern = Assert.Single(result.Patterns);
            // Shared stops a and c keep their places, and b from list 1 comes before d from list
            // 2.
            Assert.Equal(new[] { "a", "b", "d", "c" }, pattern.Value);
            Assert.Equal(new[] { 1, 2, 3 }, result.ListToPatternMapper.Keys.OrderBy(k => k));
        }

        [Fact]
        public void UseMembersAsPatternPutsSubsequencesUnderTheLongestListAndMapsCopies()
        {
            var result = new ListPatternFinder().Find(Lists("a,c", "a,b,c", "c,a", "a,c"), TypeOfPatternFinder.UseMembersAsPattern);

            Assert.Equal(2, result.Patterns.Count);
            var master = result.ListToPatternMapper[2];
            Assert.Equal(new[] { "a", "b", "c" }, result.Patterns[master]);
            Assert.Equal(master, result.ListToPatternMapper[1]);
            Assert.Equal(master, result.ListToPatternMapper[4]);
            // "c,a" holds the same stops in the other order, so it is not placed under "a,b,c".
            Assert.NotEqual(master, result.ListToPatternMapper[3]);
        }
    }
}
