// Stand-in for the map engine's shapes (ThinkGeo.Core, not served here): points, lines, areas,
// rectangles and vertices, their well-known binary, distances, buffers and the bounding box of a
// set of shapes, as the data services and the map control use them. Geometry work is done by
// NetTopologySuite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace ThinkGeo.Core
{
    public enum GeographyUnit
    {
        DecimalDegree,
        Feet,
        Meter
    }

    public enum AreaUnit
    {
        SquareMeters
    }

    public enum DistanceUnit
    {
        Meter,
        Feet,
        Kilometer,
        Mile
    }

    public struct Vertex
    {
        public Vertex(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public abstract class BaseShape
    {
        internal static readonly GeometryFactory Factory = new GeometryFactory();

        internal abstract Geometry ToGeometry();

        public virtual RectangleShape GetBoundingBox()
        {
            var envelope = ToGeometry().EnvelopeInternal;
            return new RectangleShape(envelope.MinX, envelope.MaxY, envelope.MaxX, envelope.MinY);
        }

        public byte[] GetWellKnownBinary() => new WKBWriter().Write(ToGeometry());

        public string GetWellKnownText() => ToGeometry().AsText();

        public bool IsWithin(BaseShape other) => ToGeometry().Within(other.ToGeometry());

        public bool Intersects(BaseShape other) => ToGeometry().Intersects(other.ToGeometry());

        /// <summary>
        /// The shortest distance between the two shapes, with map coordinates in the given unit.
        /// </summary>
        public double GetDistanceTo(BaseShape other, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            if (shapeUnit == GeographyUnit.DecimalDegree)
            {
                var ops = new NetTopologySuite.Operation.Distance.DistanceOp(ToGeometry(), other.ToGeometry());
                var nearest = ops.NearestPoints();
                return Units.FromMeters(Units.GreatCircleMeters(nearest[0], nearest[1]), distanceUnit);
            }

            return Units.FromMeters(Units.ToMeters(ToGeometry().Distance(other.ToGeometry()), shapeUnit), distanceUnit);
        }

        /// <summary>
        /// Turns well-known binary back into the shape it describes.
        /// </summary>
        public static BaseShape CreateShapeFromWellKnownData(byte[] wellKnownBinary) => FromGeometry(new WKBReader().Read(wellKnownBinary));

        internal static BaseShape FromGeometry(Geometry geometry)
        {
            switch (geometry)
            {
                case Point point:
                    return new PointShape(point.X, point.Y);
                case IPolygonal _:
                    return new PolygonShape(geometry);
                case ILineal _:
                    return new LineShape(geometry);
                default:
                    return new MultipointShape(geometry);
            }
        }
    }

    internal static class Units
    {
        private const double MetersPerFoot = 0.3048;
        private const double MetersPerDegreeAtEquator = 111319.49;

        public static double ToMeters(double amount, GeographyUnit unit) =>
            amount * (unit == GeographyUnit.Feet ? MetersPerFoot : unit == GeographyUnit.DecimalDegree ? MetersPerDegreeAtEquator : 1);

        public static double FromMeters(double meters, GeographyUnit unit) => meters / ToMeters(1, unit);

        public static double ToMeters(double amount, DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.Feet: return amount * MetersPerFoot;
                case DistanceUnit.Kilometer: return amount * 1000;
                case DistanceUnit.Mile: return amount * 1609.344;
                default: return amount;
            }
        }

        public static double FromMeters(double meters, DistanceUnit unit) => meters / ToMeters(1, unit);

        public static double GreatCircleMeters(Coordinate a, Coordinate b)
        {
            const double earthRadius = 6378137;
            double Rad(double degrees) => degrees * Math.PI / 180;
            var h = Math.Pow(Math.Sin(Rad(b.Y - a.Y) / 2), 2) +
                    Math.Cos(Rad(a.Y)) * Math.Cos(Rad(b.Y)) * Math.Pow(Math.Sin(Rad(b.X - a.X) / 2), 2);
            return 2 * earthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }

    public class PointShape : BaseShape
    {
        public PointShape()
        {
        }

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

        internal override Geometry ToGeometry() => Factory.CreatePoint(new Coordinate(X, Y));

        public override RectangleShape GetBoundingBox() => new RectangleShape(X, Y, X, Y);
    }

    /// <summary>
    /// Points in several places, as a query or a conversion may give them.
    /// </summary>
    public class MultipointShape : BaseShape
    {
        private readonly Geometry _geometry;

        internal MultipointShape(Geometry geometry)
        {
            _geometry = geometry;
        }

        internal override Geometry ToGeometry() => _geometry;
    }

    public abstract class LineBaseShape : BaseShape
    {
        /// <summary>
        /// The area within the distance of the line.
        /// </summary>
        public AreaBaseShape Buffer(int distance, GeographyUnit shapeUnit, DistanceUnit distanceUnit)
        {
            var inMapUnits = Units.FromMeters(Units.ToMeters(distance, distanceUnit), shapeUnit);
            return (AreaBaseShape)FromGeometry(ToGeometry().Buffer(inMapUnits));
        }

        public double GetLength(GeographyUnit shapeUnit, DistanceUnit returningUnit) =>
            Units.FromMeters(Units.ToMeters(ToGeometry().Length, shapeUnit), returningUnit);
    }

    public class LineShape : LineBaseShape
    {
        private readonly Geometry _geometry;

        public LineShape(IEnumerable<Vertex> vertices)
        {
            _geometry = Factory.CreateLineString(vertices.Select(v => new Coordinate(v.X, v.Y)).ToArray());
        }

        internal LineShape(Geometry geometry)
        {
            _geometry = geometry;
        }

        public IEnumerable<Vertex> Vertices => _geometry.Coordinates.Select(c => new Vertex(c.X, c.Y));

        internal override Geometry ToGeometry() => _geometry;
    }

    public abstract class AreaBaseShape : BaseShape
    {
        /// <summary>
        /// This stub ignores returningUnit and always gives square metres, whereas ThinkGeo
        /// converts the area to the AreaUnit asked for.
        /// </summary>
        public double GetArea(GeographyUnit shapeUnit, AreaUnit returningUnit) => ToGeometry().Area * Math.Pow(Units.ToMeters(1, shapeUnit), 2);
    }

    public class PolygonShape : AreaBaseShape
    {
        private readonly Geometry _geometry;

        /// <summary>
        /// The polygon of the outer ring's vertices; the ring is closed where it is not.
        /// </summary>
        public PolygonShape(IEnumerable<Vertex> outerRing)
        {
            var coordinates = outerRing.Select(v => new Coordinate(v.X, v.Y)).ToList();
            if (!coordinates.First().Equals2D(coordinates.Last()))
                coordinates.Add(coordinates.First());
            _geometry = Factory.CreatePolygon(coordinates.ToArray());
        }

        internal PolygonShape(Geometry geometry)
        {
            _geometry = geometry;
        }

        internal override Geometry ToGeometry() => _geometry;
    }

    public class RectangleShape : AreaBaseShape
    {
        public RectangleShape(double upperLeftX, double upperLeftY, double lowerRightX, double lowerRightY)
        {
            UpperLeftPoint = new PointShape(upperLeftX, upperLeftY);
            LowerRightPoint = new PointShape(lowerRightX, lowerRightY);
        }

        public PointShape UpperLeftPoint { get; set; }

        public PointShape LowerRightPoint { get; set; }

        public double Width => LowerRightPoint.X - UpperLeftPoint.X;

        public double Height => UpperLeftPoint.Y - LowerRightPoint.Y;

        public PointShape GetCenterPoint() => new PointShape((UpperLeftPoint.X + LowerRightPoint.X) / 2, (UpperLeftPoint.Y + LowerRightPoint.Y) / 2);

        public override RectangleShape GetBoundingBox() => new RectangleShape(UpperLeftPoint.X, UpperLeftPoint.Y, LowerRightPoint.X, LowerRightPoint.Y);

        internal override Geometry ToGeometry() =>
            Factory.ToGeometry(new Envelope(UpperLeftPoint.X, LowerRightPoint.X, LowerRightPoint.Y, UpperLeftPoint.Y));
    }

    public static class MapUtil
    {
        private const double InchesPerMeter = 39.3701;
        private const double ScreenDpi = 96;

        /// <summary>
        /// The smallest rectangle holding every shape's bounding box.
        /// </summary>
        public static RectangleShape GetBoundingBoxOfItems(IEnumerable<BaseShape> shapes)
        {
            var boxes = shapes.Select(s => s.GetBoundingBox()).ToList();
            return new RectangleShape(boxes.Min(b => b.UpperLeftPoint.X), boxes.Max(b => b.UpperLeftPoint.Y),
                                      boxes.Max(b => b.LowerRightPoint.X), boxes.Min(b => b.LowerRightPoint.Y));
        }

        /// <summary>
        /// The extent around the same centre that has the screen's width-to-height ratio and holds
        /// the whole given extent.
        /// </summary>
        public static RectangleShape GetDrawingExtent(RectangleShape worldExtent, float screenWidth, float screenHeight)
        {
            var center = worldExtent.GetCenterPoint();
            var unitsPerPixel = Math.Max(worldExtent.Width / screenWidth, worldExtent.Height / screenHeight);
            var halfWidth = unitsPerPixel * screenWidth / 2;
            var halfHeight = unitsPerPixel * screenHeight / 2;
            return new RectangleShape(center.X - halfWidth, center.Y + halfHeight, center.X + halfWidth, center.Y - halfHeight);
        }

        /// <summary>
        /// The scale (1:n) at which the extent fills a screen of the given size, at 96 dots per inch.
        /// </summary>
        public static double GetScale(GeographyUnit unit, RectangleShape extent, double screenWidth, double screenHeight)
        {
            var widthInMeters = unit == GeographyUnit.DecimalDegree
                ? Units.GreatCircleMeters(new Coordinate(extent.UpperLeftPoint.X, extent.GetCenterPoint().Y), new Coordinate(extent.LowerRightPoint.X, extent.GetCenterPoint().Y))
                : Units.ToMeters(extent.Width, unit);
            return widthInMeters * InchesPerMeter * ScreenDpi / screenWidth;
        }

        /// <summary>
        /// The extent of the given scale around the centre, for a screen of the given size.
        /// </summary>
        public static RectangleShape ZoomToScale(double scale, PointShape center, GeographyUnit unit, double screenWidth, double screenHeight)
        {
            var unitsPerPixel = Units.FromMeters(scale / (InchesPerMeter * ScreenDpi), unit);
            var halfWidth = unitsPerPixel * screenWidth / 2;
            var halfHeight = unitsPerPixel * screenHeight / 2;
            return new RectangleShape(center.X - halfWidth, center.Y + halfHeight, center.X + halfWidth, center.Y - halfHeight);
        }
    }
}
