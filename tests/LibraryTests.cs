using System;
using System.Collections.Generic;
using Privora.IO.Library;
using Xunit;

namespace GARLELIO.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void BankHolidayDatesAreFound()
        {
            Assert.Equal(new DateTime(2024, 3, 31), DateTimeHelper.EasterSunday(2024));
            Assert.Equal(new DateTime(2025, 4, 20), DateTimeHelper.EasterSunday(2025));
            Assert.Equal(new DateTime(2024, 5, 6), DateTimeHelper.GetFirstMondayInMonth(2024, 5));
            Assert.Equal(new DateTime(2024, 5, 27), DateTimeHelper.GetLastMondayInMonth(2024, 5));
            // 230 is read as hhmm: 2 h 30 min = 9000 s.
            Assert.Equal(9000, DateTimeHelper.TimeNumberToSecond(230));
        }

        [Fact]
        public void RunTimesAreReadAsMinutes()
        {
            Assert.Equal(150, ParsRunTime.ToMinutes("PT2H30M"));
            // Seconds become fractions of a minute: 1 min 30 s = 1.5.
            Assert.Equal(1.5, ParsRunTime.ToMinutes("PT1M30S"));
            // A duration with no parts gives 0.
            Assert.Equal(0, ParsRunTime.ToMinutes("PT"));
        }

        [Fact]
        public void GreatCircleDistanceIsInMilesOrKilometres()
        {
            var miles = LocationHelpers.Distance(51.5074, -0.1278, 53.4808, -2.2426);
            var km = LocationHelpers.Distance(51.5074, -0.1278, 53.4808, -2.2426, LocationHelpers.DistanceUnit.KiloMeter);

            Assert.InRange(miles, 160, 165);
            // Equal to 6 places, so both units come from one distance scaled by 1.609344 miles per
            // km.
            Assert.Equal(miles * 1.609344, km, 6);
            // Identical points must give exactly 0.
            Assert.Equal(0, LocationHelpers.Distance(51, 0, 51, 0));
        }

        [Fact]
        public void SearchAssisstantFindsJourneysByStopPrefix()
        {
            var search = new SearchAssisstant();
            var first = new SearchAssisstantNode { JourneyIndex = 1, StopIndex = 0 };
            var second = new SearchAssisstantNode { JourneyIndex = 2, StopIndex = 0 };
            search.AddInto(new List<string> { "a", "b", "c" }, first);
            search.AddInto(new List<string> { "a", "b" }, second);

            // A lookup returns every node whose stop list starts with the given stops.
            Assert.Equal(new[] { first, second }, search.GetNodes(new List<string> { "a", "b" }));
            Assert.Equal(new[] { first }, search.GetNodes(new List<string> { "a", "b", "c" }));
            Assert.Empty(search.GetNodes(new List<string> { "x" }));
            // Only the node added with three stops is returned for length 3.
            Assert.Equal(new[] { first }, search.GetTailNodes(3));

            // Deleting a node removes it under every prefix it was stored under.
            search.DeleteFrom(first);
            Assert.Equal(new[] { second }, search.GetNodes(new List<string> { "a" }));
        }
    }
}
