// Stand-in for the map engine's features, feature sources, layers and their queries
// (ThinkGeo.Core, not served here). Queries scan the source's features one by one.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ThinkGeo.Core
{
    public enum ReturningColumnsType
    {
        NoColumns,
        AllColumns
    }

    public enum DrawingQuality
    {
        Default,
        HighQuality,
        HighSpeed
    }

    /// <summary>
    /// A shape with an id and its column values.
    /// </summary>
    public class Feature
    {
        private readonly BaseShape _shape;

        public Feature(BaseShape shape)
        {
            _shape = shape;
        }

        public Feature(Vertex vertex)
            : this(vertex.X, vertex.Y)
        {
        }

        public Feature(double x, double y)
            : this(new PointShape(x, y))
        {
        }

        /// <summary>
        /// Column values come as "column:value".
        /// </summary>
        public Feature(double x, double y, string id, IEnumerable<string> columnValues)
            : this(new PointShape(x, y), id, columnValues)
        {
        }

        public Feature(byte[] wellKnownBinary, string id, IEnumerable<string> columnValues)
            : this(BaseShape.CreateShapeFromWellKnownData(wellKnownBinary), id, columnValues)
        {
        }

        private Feature(BaseShape shape, string id, IEnumerable<string> columnValues)
            : this(shape)
        {
            Id = id;
            foreach (var columnValue in columnValues)
            {
                var colon = columnValue.IndexOf(':');
                ColumnValues[columnValue.Substring(0, colon)] = columnValue.Substring(colon + 1);
            }
        }

        public string Id { get; set; } = Guid.NewGuid().ToString();

        public Dictionary<string, string> ColumnValues { get; } = new Dictionary<string, string>();

        public BaseShape GetShape() => _shape;

        public RectangleShape GetBoundingBox() => _shape.GetBoundingBox();

        public byte[] GetWellKnownBinary() => _shape.GetWellKnownBinary();

        /// <summary>
        /// The same feature with only the named columns.
        /// </summary>
        internal Feature WithColumns(IEnumerable<string> columnNames)
        {
            var copy = new Feature(_shape) { Id = Id };
            foreach (var name in columnNames.Where(ColumnValues.ContainsKey))
                copy.ColumnValues[name] = ColumnValues[name];
            return copy;
        }
    }

    public class FeatureSourceColumn
    {
        public FeatureSourceColumn(string columnName)
            : this(columnName, "String", 0)
        {
        }

        public FeatureSourceColumn(string columnName, string typeName, int maxLength)
        {
            ColumnName = columnName;
            TypeName = typeName;
            MaxLength = maxLength;
        }

        public string ColumnName { get; set; }

        public string TypeName { get; set; }

        public int MaxLength { get; set; }
    }

    /// <summary>
    /// Where a layer's features come from. With a projection converter, features are handed out
    /// in its external projection.
    /// </summary>
    public abstract class FeatureSource
    {
        public bool IsOpen { get; private set; }

        public ProjectionConverter ProjectionConverter { get; set; }

        /// <summary>
        /// The converter under its older name.
        /// </summary>
        public ProjectionConverter Projection => ProjectionConverter;

        public void Open() => IsOpen = true;

        public void Close() => IsOpen = false;

        public Collection<FeatureSourceColumn> GetColumns() => GetColumnsCore();

        /// <summary>
        /// The source's IsOpen is never checked, so features come back from a source that was never
        /// opened or was closed again; ThinkGeo instead throws when a feature source is queried
        /// before Open is called.
        /// </summary>
        public Collection<Feature> GetAllFeatures(IEnumerable<string> returningColumnNames)
        {
            var names = returningColumnNames.ToList();
            return new Collection<Feature>(GetAllFeaturesCore()
                .Select(f => ProjectionConverter == null ? f : ProjectionConverter.ConvertToExternalProjection(f))
                .Select(f => f.WithColumns(names))
                .ToList());
        }

        public Collection<Feature> GetAllFeatures(ReturningColumnsType returningColumnsType) =>
            GetAllFeatures(returningColumnsType == ReturningColumnsType.AllColumns
                ? GetColumns().Select(c => c.ColumnName)
                : Enumerable.Empty<string>());

        protected abstract Collection<FeatureSourceColumn> GetColumnsCore();

        protected abstract IEnumerable<Feature> GetAllFeaturesCore();
    }

    public class InMemoryFeatureSource : FeatureSource
    {
        public InMemoryFeatureSource(IEnumerable<FeatureSourceColumn> columns, IEnumerable<Feature> features)
        {
            Columns = new Collection<FeatureSourceColumn>(columns.ToList());
            InternalFeatures = new Collection<Feature>(features.ToList());
        }

        public Collection<FeatureSourceColumn> Columns { get; }

        public Collection<Feature> InternalFeatures { get; }

        protected override Collection<FeatureSourceColumn> GetColumnsCore() => new Collection<FeatureSourceColumn>(Columns.ToList());

        protected override IEnumerable<Feature> GetAllFeaturesCore() => InternalFeatures;
    }

    /// <summary>
    /// Spatial and column queries against a feature source.
    /// </summary>
    public class QueryTools
    {
        private readonly FeatureSource _featureSource;

        public QueryTools(FeatureSource featureSource)
        {
            _featureSource = featureSource;
        }

        public Collection<FeatureSourceColumn> GetColumns() => _featureSource.GetColumns();

        /// <summary>
        /// Up to the given count of features, nearest first, within the search radius.
        /// </summary>
        public Collection<Feature> GetFeaturesNearestTo(PointShape targetShape, GeographyUnit unitOfData, int maxItemsToFind, IEnumerable<string> returningColumnNames, double searchRadius, DistanceUnit unitOfSearchRadius) =>
            Nearest(_featureSource.GetAllFeatures(returningColumnNames), targetShape, unitOfData, maxItemsToFind, searchRadius, unitOfSearchRadius);

        public Collection<Feature> GetFeaturesNearestTo(PointShape targetShape, GeographyUnit unitOfData, int maxItemsToFind, ReturningColumnsType returningColumnsType) =>
            Nearest(_featureSource.GetAllFeatures(returningColumnsType), targetShape, unitOfData, maxItemsToFind, double.MaxValue, DistanceUnit.Meter);

        public Collection<Feature> GetFeaturesWithin(Feature targetFeature, ReturningColumnsType returningColumnsType) =>
            new Collection<Feature>(_featureSource.GetAllFeatures(returningColumnsType).Where(f => f.GetShape().IsWithin(targetFeature.GetShape())).ToList());

        public Collection<Feature> GetFeaturesIntersecting(Feature targetFeature, ReturningColumnsType returningColumnsType) =>
            new Collection<Feature>(_featureSource.GetAllFeatures(returningColumnsType).Where(f => f.GetShape().Intersects(targetFeature.GetShape())).ToList());

        private static Collection<Feature> Nearest(IEnumerable<Feature> features, PointShape target, GeographyUnit unitOfData, int maxItemsToFind, double searchRadius, DistanceUnit unitOfSearchRadius) =>
            new Collection<Feature>(features
                .Select(f => new { Feature = f, Distance = f.GetShape().GetDistanceTo(target, unitOfData, unitOfSearchRadius) })
                .Where(f => f.Distance <= searchRadius)
                .OrderBy(f => f.Distance)
                .Take(maxItemsToFind)
                .Select(f => f.Feature)
                .ToList());
    }

    public abstract class Layer
    {
        public string Name { get; set; }

        public bool IsVisible { get; set; } = true;

        public bool IsOpen { get; private set; }

        public void Open()
        {
            OpenCore();
            IsOpen = true;
        }

        public void Close()
        {
            CloseCore();
            IsOpen = false;
        }

        public void Draw(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            if (IsVisible)
                DrawCore(canvas, labelsInAllLayers);
        }

        public virtual RectangleShape GetBoundingBox() => null;

        protected virtual void OpenCore()
        {
        }

        protected virtual void CloseCore()
        {
        }

        protected abstract void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers);
    }

    public class FeatureLayer : Layer
    {
        private FeatureSource _featureSource;

        public FeatureSource FeatureSource
        {
            get => _featureSource;
            set
            {
                _featureSource = value;
                QueryTools = new QueryTools(value);
            }
        }

        public QueryTools QueryTools { get; private set; }

        public ZoomLevelSet ZoomLevelSet { get; set; } = new ZoomLevelSet();

        public DrawingQuality DrawingQuality { get; set; }

        public override RectangleShape GetBoundingBox()
        {
            var shapes = FeatureSource.GetAllFeatures(ReturningColumnsType.NoColumns).Select(f => f.GetShape()).ToList();
            return shapes.Any() ? MapUtil.GetBoundingBoxOfItems(shapes) : null;
        }

        protected override void OpenCore() => FeatureSource.Open();

        protected override void CloseCore() => FeatureSource.Close();

        /// <summary>
        /// Hands every feature in the canvas extent, with the style of the canvas scale, to the
        /// canvas.
        /// </summary>
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            var zoomLevel = ZoomLevelSet.GetZoomLevelForDrawing(canvas.CurrentScale);
            if (zoomLevel == null)
                return;
            var extent = canvas.CurrentWorldExtent == null ? null : new Feature(canvas.CurrentWorldExtent);
            foreach (var feature in FeatureSource.GetAllFeatures(ReturningColumnsType.AllColumns))
                if (extent == null || feature.GetShape().Intersects(extent.GetShape()))
                    canvas.DrawFeature(feature, zoomLevel);
        }
    }

    public class InMemoryFeatureLayer : FeatureLayer
    {
        public InMemoryFeatureLayer()
            : this(new Collection<FeatureSourceColumn>(), new Collection<Feature>())
        {
        }

        public InMemoryFeatureLayer(Collection<FeatureSourceColumn> featureSourceColumns, IEnumerable<Feature> features)
        {
            FeatureSource = new InMemoryFeatureSource(featureSourceColumns ?? new Collection<FeatureSourceColumn>(), features);
        }

        public Collection<Feature> InternalFeatures => ((InMemoryFeatureSource)FeatureSource).InternalFeatures;

        public Collection<FeatureSourceColumn> Columns => ((InMemoryFeatureSource)FeatureSource).Columns;

        public void Clear() => InternalFeatures.Clear();

        /// <summary>
        /// Queries scan the features in memory, so there is no index to build.
        /// </summary>
        public void BuildIndex()
        {
        }
    }
}
