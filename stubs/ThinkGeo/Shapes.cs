// Stand-in for the map engine's shapes (ThinkGeo.Core, not served here): points, rectangles
// and the bounding box of a set of points, as the data services use them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ThinkGeo.Core
{
    public abstract class BaseShape
    {
        public abstract RectangleShape GetBoundingBox();
    }

    public class PointShape : BaseShape
    {
        public PointShape(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// From well-known text such as "POINT(451000 206000)".
        /// </summary>
        public PointShape(string wellKnownText)
        {
            var open = wellKnownText.IndexOf('(');
            var close = wellKnownText.LastIndexOf(')');
            if (!wellKnownText.TrimStart().StartsWith("POINT", StringComparison.OrdinalIgnoreCase) || open < 0 || close < open)
                throw new ArgumentException($"'{wellKnownText}' is not the well-known text of a point.", nameof(wellKnownText));
            var coordinates = wellKnownText.Substring(open + 1, close - open - 1).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            X = double.Parse(coordinates[0], CultureInfo.InvariantCulture);
            Y = double.Parse(coordinates[1], CultureInfo.InvariantCulture);
        }

        public double X { get; set; }

        public double Y { get; set; }

        public override RectangleShape GetBoundingBox() => new RectangleShape(X, Y, X, Y);
    }

    public class RectangleShape : BaseShape
    {
        public RectangleShape(double upperLeftX, double upperLeftY, double lowerRightX, double lowerRightY)
        {
            UpperLeftPoint = new PointShape(upperLeftX, upperLeftY);
            LowerRightPoint = new PointShape(lowerRightX, lowerRightY);
        }

        public PointShape UpperLeftPoint { get; set; }

        public PointShape LowerRightPoint { get; set; }

        public override RectangleShape GetBoundingBox() => new RectangleShape(UpperLeftPoint.X, UpperLeftPoint.Y, LowerRightPoint.X, LowerRightPoint.Y);
    }

    public static class MapUtil
    {
        /// <summary>
        /// The smallest rectangle holding every shape's bounding box.
        /// </summary>
        public static RectangleShape GetBoundingBoxOfItems(IEnumerable<BaseShape> shapes)
        {
            var boxes = shapes.Select(s => s.GetBoundingBox()).ToList();
            return new RectangleShape(boxes.Min(b => b.UpperLeftPoint.X), boxes.Max(b => b.UpperLeftPoint.Y),
                                      boxes.Max(b => b.LowerRightPoint.X), boxes.Min(b => b.LowerRightPoint.Y));
        }
    }
}
