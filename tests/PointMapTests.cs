using System;
using System.Collections.Generic;
using PointMap;
using PointMap.Geometry;
using Xunit;

namespace GARLELIO.Tests
{
    public class PointMapTests
    {
        [Fact]
        public void PointsCompareByDistanceAndCoordinates()
        {
            var a = new PrivoraPoint(0, 0);
            var b = new PrivoraPoint(3, 4);

            Assert.Equal(5, a.Distance(b), 9);
            Assert.False(a.HasSameCoordinationWith(b));
            Assert.True(a.HasSameCoordinationWith(b, 5));
            Assert.True(b.HasSameCoordinationWith(new PrivoraPoint(3.0000000001, 4)));
            // Each coordinate is cut to whole units and padded to six digits, so 12.7 gives
            // 000012.
            Assert.Equal("000012000345", new PrivoraPoint(12.7, 345).ToString());
            Assert.Equal(5, new PrivoraPoint(0, 0).ArcNumber(new PrivoraPoint(-1, 0)));
        }

        [Fact]
        public void ToKvpGivesTheSameKeyForNearlyEqualPositions()
        {
            // ToKVP cuts to two decimals rather than rounding: 20.456 gives 20.45, so both points
            // share one key.
            Assert.Equal(new PrivoraPoint(10.123, 20.456).ToKVP(), new PrivoraPoint(10.1249, 20.4561).ToKVP());
            Assert.Equal(new KeyValuePair<double, double>(10.12, 20.45), new PrivoraPoint(10.123, 20.456).ToKVP());
        }

        [Fact]
        public void CloneCopiesNestedObjects()
        {
            var source = new List<PrivoraPoint> { new PrivoraPoint(1, 2) };
            var copy = source.Clone();
            // The source must not change, so Clone has to copy the points themselves.
            copy[0].XCoord = 9;

            Assert.Equal(1, source[0].XCoord);
            Assert.Equal(new DateTime(2026, 12, 7), new DateTime(2026, 12, 13).StartOfWeek(DayOfWeek.Monday));
        }
    }
}
