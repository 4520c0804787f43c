// Stand-in for the spatial library behind Entity Framework 6's DbGeometry. EF6's own default
// spatial services need SQL Server's native spatial types, which this OS lacks. These services hand
// the geometry on to NetTopologySuite: they read and write WKT and work out validity, length,
// vertices, point coordinates and intersection, the operations the road and DRT calculations call.
// The other operations are not used by the program and throw NotSupportedException.
// Register() adds them through EF6's configuration hook (DbConfiguration.Loaded).
using System;
using System.Data.Entity;
using System.Data.Entity.Spatial;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Stubs.Spatial
{
    /// <summary>
    /// Every operation here that throws NotSupportedException, the geography ones included, is
    /// supported by EF6's SQL Server spatial services; code that calls one works there but fails
    /// here.
    /// </summary>
    public class NtsSpatialServices : DbSpatialServices
    {
        public static readonly NtsSpatialServices Instance = new NtsSpatialServices();
        private static bool _registered;

        /// <summary>
        /// Makes these the spatial services of every EF6 configuration loaded from now on. Call it
        /// before anything in the process uses EF6.
        /// </summary>
        public static void Register()
        {
            lock (Instance)
            {
                if (_registered) return;
                _registered = true;
                DbConfiguration.Loaded += (sender, args) => args.ReplaceService<DbSpatialServices>((services, key) => Instance);
            }
        }

        private DbGeometry Wrap(Geometry geometry) => CreateGeometry(this, geometry);

        private static Geometry Nts(DbGeometry geometry) => (Geometry)geometry.ProviderValue;

        private static NotSupportedException NotUsed() =>
            new NotSupportedException("This spatial operation is not used by the program and has no stand-in.");

        public override DbGeography GeographyFromProviderValue(object providerValue) => throw NotUsed();
        public override object CreateProviderValue(DbGeographyWellKnownValue wellKnownValue) => throw NotUsed();
        public override DbGeographyWellKnownValue CreateWellKnownValue(DbGeography geographyValue) => throw NotUsed();
        public override DbGeography GeographyFromBinary(byte[] wellKnownBinary) => throw NotUsed();
        public override DbGeography GeographyFromBinary(byte[] wellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyLineFromBinary(byte[] lineWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyPointFromBinary(byte[] pointWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyPolygonFromBinary(byte[] polygonWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyMultiLineFromBinary(byte[] multiLineWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyMultiPointFromBinary(byte[] multiPointWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyMultiPolygonFromBinary(byte[] multiPolygonWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyCollectionFromBinary(byte[] geographyCollectionWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyFromText(string wellKnownText) => throw NotUsed();
        public override DbGeography GeographyFromText(string wellKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyLineFromText(string lineWellKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyPointFromText(string pointWellKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyPolygonFromText(string polygonWellKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyMultiLineFromText(string multiLineWellKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyMultiPointFromText(string multiPointWellKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyMultiPolygonFromText(string multiPolygonKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyCollectionFromText(string geographyCollectionWellKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeography GeographyFromGml(string geographyMarkup) => throw NotUsed();
        public override DbGeography GeographyFromGml(string geographyMarkup, int coordinateSystemId) => throw NotUsed();
        public override int GetCoordinateSystemId(DbGeography geographyValue) => throw NotUsed();
        public override int GetDimension(DbGeography geographyValue) => throw NotUsed();
        public override string GetSpatialTypeName(DbGeography geographyValue) => throw NotUsed();
        public override bool GetIsEmpty(DbGeography geographyValue) => throw NotUsed();
        public override string AsText(DbGeography geographyValue) => throw NotUsed();
        public override byte[] AsBinary(DbGeography geographyValue) => throw NotUsed();
        public override string AsGml(DbGeography geographyValue) => throw NotUsed();
        public override bool SpatialEquals(DbGeography geographyValue, DbGeography otherGeography) => throw NotUsed();
        public override bool Disjoint(DbGeography geographyValue, DbGeography otherGeography) => throw NotUsed();
        public override bool Intersects(DbGeography geographyValue, DbGeography otherGeography) => throw NotUsed();
        public override DbGeography Buffer(DbGeography geographyValue, double distance) => throw NotUsed();
        public override double Distance(DbGeography geographyValue, DbGeography otherGeography) => throw NotUsed();
        public override DbGeography Intersection(DbGeography geographyValue, DbGeography otherGeography) => throw NotUsed();
        public override DbGeography Union(DbGeography geographyValue, DbGeography otherGeography) => throw NotUsed();
        public override DbGeography Difference(DbGeography geographyValue, DbGeography otherGeography) => throw NotUsed();
        public override DbGeography SymmetricDifference(DbGeography geographyValue, DbGeography otherGeography) => throw NotUsed();
        public override int? GetElementCount(DbGeography geographyValue) => throw NotUsed();
        public override DbGeography ElementAt(DbGeography geographyValue, int index) => throw NotUsed();
        public override double? GetLatitude(DbGeography geographyValue) => throw NotUsed();
        public override double? GetLongitude(DbGeography geographyValue) => throw NotUsed();
        public override double? GetElevation(DbGeography geographyValue) => throw NotUsed();
        public override double? GetMeasure(DbGeography geographyValue) => throw NotUsed();
        public override double? GetLength(DbGeography geographyValue) => throw NotUsed();
        public override DbGeography GetStartPoint(DbGeography geographyValue) => throw NotUsed();
        public override DbGeography GetEndPoint(DbGeography geographyValue) => throw NotUsed();
        public override bool? GetIsClosed(DbGeography geographyValue) => throw NotUsed();
        public override int? GetPointCount(DbGeography geographyValue) => throw NotUsed();
        public override DbGeography PointAt(DbGeography geographyValue, int index) => throw NotUsed();
        public override double? GetArea(DbGeography geographyValue) => throw NotUsed();
        public override object CreateProviderValue(DbGeometryWellKnownValue wellKnownValue) => throw NotUsed();
        public override DbGeometryWellKnownValue CreateWellKnownValue(DbGeometry geometryValue) => throw NotUsed();
        public override DbGeometry GeometryFromProviderValue(object providerValue) => throw NotUsed();
        public override DbGeometry GeometryFromBinary(byte[] wellKnownBinary) => throw NotUsed();
        public override DbGeometry GeometryFromBinary(byte[] wellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryLineFromBinary(byte[] lineWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryPointFromBinary(byte[] pointWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryPolygonFromBinary(byte[] polygonWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryMultiLineFromBinary(byte[] multiLineWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryMultiPointFromBinary(byte[] multiPointWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryMultiPolygonFromBinary(byte[] multiPolygonWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryCollectionFromBinary(byte[] geometryCollectionWellKnownBinary, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryFromText(string wellKnownText)
            => GeometryFromText(wellKnownText, DbGeometry.DefaultCoordinateSystemId);
        public override DbGeometry GeometryFromText(string wellKnownText, int coordinateSystemId)
            => Wrap(new WKTReader { DefaultSRID = coordinateSystemId }.Read(wellKnownText));
        public override DbGeometry GeometryLineFromText(string lineWellKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryPointFromText(string pointWellKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryPolygonFromText(string polygonWellKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryMultiLineFromText(string multiLineWellKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryMultiPointFromText(string multiPointWellKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryMultiPolygonFromText(string multiPolygonKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryCollectionFromText(string geometryCollectionWellKnownText, int coordinateSystemId) => throw NotUsed();
        public override DbGeometry GeometryFromGml(string geometryMarkup) => throw NotUsed();
        public override DbGeometry GeometryFromGml(string geometryMarkup, int coordinateSystemId) => throw NotUsed();
        public override int GetCoordinateSystemId(DbGeometry geometryValue)
            => Nts(geometryValue).SRID;
        public override DbGeometry GetBoundary(DbGeometry geometryValue) => throw NotUsed();
        public override int GetDimension(DbGeometry geometryValue) => throw NotUsed();
        public override DbGeometry GetEnvelope(DbGeometry geometryValue) => throw NotUsed();
        public override string GetSpatialTypeName(DbGeometry geometryValue) => throw NotUsed();
        public override bool GetIsEmpty(DbGeometry geometryValue) => throw NotUsed();
        public override bool GetIsSimple(DbGeometry geometryValue) => throw NotUsed();
        public override bool GetIsValid(DbGeometry geometryValue)
            => Nts(geometryValue).IsValid;
        public override string AsText(DbGeometry geometryValue)
            => new WKTWriter(3).Write(Nts(geometryValue));
        public override byte[] AsBinary(DbGeometry geometryValue) => throw NotUsed();
        public override string AsGml(DbGeometry geometryValue) => throw NotUsed();
        public override bool SpatialEquals(DbGeometry geometryValue, DbGeometry otherGeometry) => throw NotUsed();
        public override bool Disjoint(DbGeometry geometryValue, DbGeometry otherGeometry) => throw NotUsed();
        public override bool Intersects(DbGeometry geometryValue, DbGeometry otherGeometry)
            => Nts(geometryValue).Intersects(Nts(otherGeometry));
        public override bool Touches(DbGeometry geometryValue, DbGeometry otherGeometry) => throw NotUsed();
        public override bool Crosses(DbGeometry geometryValue, DbGeometry otherGeometry) => throw NotUsed();
        public override bool Within(DbGeometry geometryValue, DbGeometry otherGeometry) => throw NotUsed();
        public override bool Contains(DbGeometry geometryValue, DbGeometry otherGeometry) => throw NotUsed();
        public override bool Overlaps(DbGeometry geometryValue, DbGeometry otherGeometry) => throw NotUsed();
        public override bool Relate(DbGeometry geometryValue, DbGeometry otherGeometry, string matrix) => throw NotUsed();
        public override DbGeometry Buffer(DbGeometry geometryValue, double distance) => throw NotUsed();
        public override double Distance(DbGeometry geometryValue, DbGeometry otherGeometry) => throw NotUsed();
        public override DbGeometry GetConvexHull(DbGeometry geometryValue) => throw NotUsed();
        public override DbGeometry Intersection(DbGeometry geometryValue, DbGeometry otherGeometry) => throw NotUsed();
        public override DbGeometry Union(DbGeometry geometryValue, DbGeometry otherGeometry) => throw NotUsed();
        public override DbGeometry Difference(DbGeometry geometryValue, DbGeometry otherGeometry) => throw NotUsed();
        public override DbGeometry SymmetricDifference(DbGeometry geometryValue, DbGeometry otherGeometry) => throw NotUsed();
        public override int? GetElementCount(DbGeometry geometryValue) => throw NotUsed();
        public override DbGeometry ElementAt(DbGeometry geometryValue, int index) => throw NotUsed();
        public override double? GetXCoordinate(DbGeometry geometryValue)
            => Nts(geometryValue) is Point p ? p.X : (double?)null;
        public override double? GetYCoordinate(DbGeometry geometryValue)
            => Nts(geometryValue) is Point p ? p.Y : (double?)null;
        public override double? GetElevation(DbGeometry geometryValue) => throw NotUsed();
        public override double? GetMeasure(DbGeometry geometryValue) => throw NotUsed();
        public override double? GetLength(DbGeometry geometryValue)
            => Nts(geometryValue).Length;
        public override DbGeometry GetStartPoint(DbGeometry geometryValue) => throw NotUsed();
        public override DbGeometry GetEndPoint(DbGeometry geometryValue) => throw NotUsed();
        public override bool? GetIsClosed(DbGeometry geometryValue) => throw NotUsed();
        public override bool? GetIsRing(DbGeometry geometryValue) => throw NotUsed();
        public override int? GetPointCount(DbGeometry geometryValue)
            => Nts(geometryValue).NumPoints;
        // 1-based, as in SQL Server's STPointN: 1 is the first vertex; out of range gives null.
        public override DbGeometry PointAt(DbGeometry geometryValue, int index)
        {
            var geometry = Nts(geometryValue);
            if (index < 1 || index > geometry.NumPoints) return null;
            var point = geometry.Factory.CreatePoint(geometry.Coordinates[index - 1]);
            point.SRID = geometry.SRID;
            return Wrap(point);
        }
        public override double? GetArea(DbGeometry geometryValue) => throw NotUsed();
        public override DbGeometry GetCentroid(DbGeometry geometryValue) => throw NotUsed();
        public override DbGeometry GetPointOnSurface(DbGeometry geometryValue) => throw NotUsed();
        public override DbGeometry GetExteriorRing(DbGeometry geometryValue) => throw NotUsed();
        public override int? GetInteriorRingCount(DbGeometry geometryValue) => throw NotUsed();
        public override DbGeometry InteriorRingAt(DbGeometry geometryValue, int index) => throw NotUsed();
    }
}
