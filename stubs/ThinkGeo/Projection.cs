// Stand-in for the map engine's projection converter (ThinkGeo.Core, not served here): converts
// shapes and features between two coordinate systems given by their EPSG numbers, through
// ProjNET. It knows WGS 84 (4326), Web Mercator (3857) and the British National Grid (27700).
using System;
using System.Collections.Generic;
using NetTopologySuite.Geometries;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace ThinkGeo.Core
{
    public class ProjectionConverter
    {
        private const string BritishNationalGrid =
            "PROJCS[\"OSGB 1936 / British National Grid\",GEOGCS[\"OSGB 1936\",DATUM[\"OSGB_1936\",SPHEROID[\"Airy 1830\",6377563.396,299.3249646]," +
            "TOWGS84[446.448,-125.157,542.06,0.15,0.247,0.842,-20.489]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]," +
            "PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",49],PARAMETER[\"central_meridian\",-2]," +
            "PARAMETER[\"scale_factor\",0.9996012717],PARAMETER[\"false_easting\",400000],PARAMETER[\"false_northing\",-100000],UNIT[\"metre\",1]]";

        private MathTransform _transform;

        public ProjectionConverter(int internalSrid, int externalSrid)
        {
            InternalSrid = internalSrid;
            ExternalSrid = externalSrid;
        }

        public int InternalSrid { get; }

        public int ExternalSrid { get; }

        public bool IsOpen => _transform != null;

        public void Open()
        {
            _transform = new CoordinateTransformationFactory()
                .CreateFromCoordinateSystems(CoordinateSystemOf(InternalSrid), CoordinateSystemOf(ExternalSrid)).MathTransform;
        }

        public void Close() => _transform = null;

        public BaseShape ConvertToExternalProjection(BaseShape shape)
        {
            if (!IsOpen)
                Open();
            var geometry = shape.ToGeometry().Copy();
            geometry.Apply(new TransformFilter(_transform));
            return BaseShape.FromGeometry(geometry);
        }

        public Feature ConvertToExternalProjection(Feature feature)
        {
            var converted = new Feature(ConvertToExternalProjection(feature.GetShape())) { Id = feature.Id };
            foreach (var columnValue in feature.ColumnValues)
                converted.ColumnValues.Add(columnValue.Key, columnValue.Value);
            return converted;
        }

        private static CoordinateSystem CoordinateSystemOf(int srid)
        {
            switch (srid)
            {
                case 4326:
                    return GeographicCoordinateSystem.WGS84;
                case 3857:
                    return ProjectedCoordinateSystem.WebMercator;
                case 27700:
                    return new CoordinateSystemFactory().CreateFromWkt(BritishNationalGrid);
                default:
                    // Only these three EPSG numbers work in this stub, and any other throws;
                    // ThinkGeo's own converter takes any EPSG number.
                    throw new NotSupportedException($"EPSG:{srid} is not one of the coordinate systems known here (4326, 3857, 27700).");
            }
        }

        private sealed class TransformFilter : ICoordinateSequenceFilter
        {
            private readonly MathTransform _transform;

            public TransformFilter(MathTransform transform)
            {
                _transform = transform;
            }

            public bool Done => false;

            public bool GeometryChanged => true;

            public void Filter(CoordinateSequence seq, int i)
            {
                var (x, y) = _transform.Transform(seq.GetX(i), seq.GetY(i));
                seq.SetX(i, x);
                seq.SetY(i, y);
            }
        }
    }
}
