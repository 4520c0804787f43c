// Stand-in for the map engine's overlays (ThinkGeo.Core, not served here): keyed collections,
// layer overlays that hand their layers a plain canvas, markers, the track overlay that turns
// mouse input into shapes, and the edit overlay with its control points. Web tile overlays hold
// their settings and fetch nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows.Controls;
using System.Windows.Media;
using NetTopologySuite.Utilities;

namespace ThinkGeo.Core
{
    /// <summary>
    /// A collection whose items also have a key; the first item is drawn first (at the bottom).
    /// </summary>
    public class GeoCollection<T> : Collection<T>
    {
        private readonly List<string> _keys = new List<string>();
        private string _pendingKey;

        public T this[string key] => this[IndexOfKey(key)];

        public void Add(string key, T item) => Insert(Count, key, item);

        public void Insert(int index, string key, T item)
        {
            if (Contains(key))
                throw new ArgumentException($"An item with the key '{key}' is already in the collection.", nameof(key));
            _pendingKey = key;
            try
            {
                Insert(index, item);
            }
            finally
            {
                _pendingKey = null;
            }
        }

        public bool Contains(string key) => _keys.Contains(key);

        public bool Remove(string key)
        {
            var index = _keys.IndexOf(key);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void MoveTo(int fromIndex, int toIndex)
        {
            var key = _keys[fromIndex];
            var item = this[fromIndex];
            RemoveAt(fromIndex);
            Insert(Math.Min(toIndex, Count), key, item);
        }

        public void MoveToTop(T item) => MoveTo(IndexOf(item), Count - 1);

        public void MoveToBottom(string key) => MoveTo(IndexOfKey(key), 0);

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            _keys.Insert(index, _pendingKey ?? Guid.NewGuid().ToString());
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            _keys.RemoveAt(index);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            _keys.Clear();
        }

        private int IndexOfKey(string key)
        {
            var index = _keys.IndexOf(key);
            if (index < 0)
                throw new KeyNotFoundException($"No item has the key '{key}'.");
            return index;
        }
    }

    public enum OverlayRefreshType
    {
        Redraw,
        Pan
    }

    public class DrawingOverlayEventArgs : EventArgs
    {
        public DrawingOverlayEventArgs(RectangleShape extent)
        {
            Extent = extent;
        }

        public RectangleShape Extent { get; }
    }

    public class DrawnOverlayEventArgs : EventArgs
    {
        public DrawnOverlayEventArgs(RectangleShape extent)
        {
            Extent = extent;
        }

        public RectangleShape Extent { get; }
    }

    public abstract class Overlay : IDisposable
    {
        public string Name { get; set; }

        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// The map the overlay was last drawn on.
        /// </summary>
        protected internal MapViewBase MapView { get; internal set; }

        public event EventHandler<DrawingOverlayEventArgs> Drawing;

        public event EventHandler<DrawnOverlayEventArgs> Drawn;

        public void Refresh()
        {
            if (MapView != null)
                Draw(MapView, OverlayRefreshType.Redraw);
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal void Draw(MapViewBase mapView, OverlayRefreshType refreshType)
        {
            MapView = mapView;
            if (!IsVisible)
                return;
            Drawing?.Invoke(this, new DrawingOverlayEventArgs(mapView.CurrentExtent));
            DrawCore(mapView.CurrentExtent, refreshType);
            Drawn?.Invoke(this, new DrawnOverlayEventArgs(mapView.CurrentExtent));
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected virtual void DrawCore(RectangleShape targetExtent, OverlayRefreshType refreshType)
        {
        }

        /// <summary>
        /// Hands each visible layer a canvas of the map's size and the target extent.
        /// </summary>
        protected void DrawLayers(IEnumerable<Layer> layers, RectangleShape targetExtent)
        {
            var canvas = new GeoCanvas((float)Math.Max(MapView.ActualWidth, 1), (float)Math.Max(MapView.ActualHeight, 1), targetExtent, MapView.MapUnit);
            var labels = new Collection<SimpleCandidate>();
            foreach (var layer in layers.Where(l => l.IsVisible).ToList())
            {
                if (!layer.IsOpen)
                    layer.Open();
                layer.Draw(canvas, labels);
            }
        }
    }

    public class DrawTilesProgressChangedTileOverlayEventArgs : EventArgs
    {
        public DrawTilesProgressChangedTileOverlayEventArgs(int progressPercentage)
        {
            ProgressPercentage = progressPercentage;
        }

        public int ProgressPercentage { get; }
    }

    public enum TileSizeMode
    {
        Default,
        Enlarged
    }

    public enum DrawingExceptionMode
    {
        ThrowException,
        DrawException,
        DrawErrorImage
    }

    public abstract class TileOverlay : Overlay
    {
        public TileCache TileCache { get; set; }

        public TileType TileType { get; set; }

        public RasterTileFormat ImageFormat { get; set; }

        public WebProxy WebProxy { get; set; }

        public DrawingExceptionMode DrawingExceptionMode { get; set; }

        public event EventHandler<DrawTilesProgressChangedTileOverlayEventArgs> DrawTilesProgressChanged;

        public event EventHandler<SendingWebRequestEventArgs> SendingWebRequest;

        protected void OnDrawTilesProgressChanged(int progressPercentage) =>
            DrawTilesProgressChanged?.Invoke(this, new DrawTilesProgressChangedTileOverlayEventArgs(progressPercentage));
    }

    public class LayerOverlay : TileOverlay
    {
        public LayerOverlay()
        {
        }

        public LayerOverlay(IEnumerable<Layer> layers)
        {
            foreach (var layer in layers)
                Layers.Add(layer);
        }

        public GeoCollection<Layer> Layers { get; } = new GeoCollection<Layer>();

        protected override void DrawCore(RectangleShape targetExtent, OverlayRefreshType refreshType)
        {
            OnDrawTilesProgressChanged(0);
            DrawLayers(Layers, targetExtent);
            OnDrawTilesProgressChanged(100);
        }
    }

    public class GoogleMapsOverlay : TileOverlay
    {
        public GoogleMapsMapType MapType { get; set; }

        public string ClientId { get; set; }

        public string PrivateKey { get; set; }
    }

    public class BingMapsOverlay : TileOverlay
    {
        public BingMapsOverlay(string applicationId)
        {
            ApplicationId = applicationId;
        }

        public string ApplicationId { get; }

        public BingMapsMapType MapType { get; set; }

        public TileSizeMode TileSizeMode { get; set; }

        public LogoImage Logo { get; } = new LogoImage();
    }

    public class WmsOverlay : TileOverlay
    {
        public Uri ServerUri { get; set; }

        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }

    public class OpenStreetMapOverlay : TileOverlay
    {
        public string UserAgent { get; set; }
    }

    public class AdornmentOverlay : Overlay
    {
        public GeoCollection<AdornmentLayer> Layers { get; } = new GeoCollection<AdornmentLayer>();

        protected override void DrawCore(RectangleShape targetExtent, OverlayRefreshType refreshType) => DrawLayers(Layers, targetExtent);
    }

    public enum MarkerDragMode
    {
        None,
        Drag,
        CopyWithShiftKey
    }

    /// <summary>
    /// A WPF content control at a world position.
    /// </summary>
    public class Marker : ContentControl
    {
        public Marker(double x, double y)
        {
            Position = new System.Windows.Point(x, y);
        }

        public System.Windows.Point Position { get; set; }

        public ImageSource ImageSource { get; set; }

        public double XOffset { get; set; }

        public double YOffset { get; set; }
    }

    public class MarkerDraggedSimpleMarkerOverlayEventArgs : EventArgs
    {
        public MarkerDraggedSimpleMarkerOverlayEventArgs(Marker draggedMarker)
        {
            DraggedMarker = draggedMarker;
        }

        public Marker DraggedMarker { get; }
    }

    public class SimpleMarkerOverlay : Overlay
    {
        public Collection<Marker> Markers { get; } = new Collection<Marker>();

        public MarkerDragMode DragMode { get; set; }

        public event EventHandler<MarkerDraggedSimpleMarkerOverlayEventArgs> MarkerDragged;

        /// <summary>
        /// Moves the marker, as dragging it with the mouse does, where dragging is on.
        /// </summary>
        public void DragMarker(Marker marker, System.Windows.Point newPosition)
        {
            if (DragMode == MarkerDragMode.None)
                return;
            marker.Position = newPosition;
            MarkerDragged?.Invoke(this, new MarkerDraggedSimpleMarkerOverlayEventArgs(marker));
        }
    }

    public enum TrackMode
    {
        None,
        Point,
        Line,
        Rectangle,
        Polygon,
        Circle,
        Ellipse
    }

    public class TrackStartedTrackInteractiveOverlayEventArgs : EventArgs
    {
        public TrackStartedTrackInteractiveOverlayEventArgs(PointShape startedVertex)
        {
            StartedVertex = startedVertex;
        }

        public PointShape StartedVertex { get; }
    }

    public class TrackEndedTrackInteractiveOverlayEventArgs : EventArgs
    {
        public TrackEndedTrackInteractiveOverlayEventArgs(BaseShape trackShape)
        {
            TrackShape = trackShape;
        }

        public BaseShape TrackShape { get; }
    }

    public class VertexAddedTrackInteractiveOverlayEventArgs : EventArgs
    {
        public VertexAddedTrackInteractiveOverlayEventArgs(Vertex addedVertex)
        {
            AddedVertex = addedVertex;
        }

        public Vertex AddedVertex { get; }
    }

    public abstract class InteractiveOverlay : Overlay
    {
    }

    /// <summary>
    /// Turns mouse input into a shape of the track mode: a point on a click, a rectangle, circle or
    /// ellipse from press to release, a line or polygon of clicked vertices ended by a double click.
    /// The finished shape is added to the track layer.
    /// </summary>
    public class TrackInteractiveOverlay : InteractiveOverlay
    {
        private readonly List<Vertex> _vertices = new List<Vertex>();
        private Vertex? _mousePosition;

        public TrackMode TrackMode { get; set; }

        public InMemoryFeatureLayer TrackShapeLayer { get; } = new InMemoryFeatureLayer();

        public bool IsTracking => _vertices.Any();

        public event EventHandler<TrackStartedTrackInteractiveOverlayEventArgs> TrackStarted;

        public event EventHandler<TrackEndedTrackInteractiveOverlayEventArgs> TrackEnded;

        public event EventHandler<VertexAddedTrackInteractiveOverlayEventArgs> VertexAdded;

        /// <summary>
        /// The shape tracked so far, up to the mouse position; null before tracking starts.
        /// </summary>
        public BaseShape GetTrackingShape()
        {
            var points = _mousePosition.HasValue && TrackMode != TrackMode.Point ? _vertices.Append(_mousePosition.Value).ToList() : _vertices.ToList();
            if (!points.Any())
                return null;
            var first = points.First();
            var last = points.Last();
            switch (TrackMode)
            {
                case TrackMode.Point:
                    return new PointShape(first.X, first.Y);
                case TrackMode.Line:
                    return points.Count > 1 ? new LineShape(points) : (BaseShape)new PointShape(first.X, first.Y);
                case TrackMode.Polygon:
                    return points.Count > 2 ? new PolygonShape(points) : points.Count > 1 ? new LineShape(points) : (BaseShape)new PointShape(first.X, first.Y);
                case TrackMode.Rectangle:
                    return new RectangleShape(Math.Min(first.X, last.X), Math.Max(first.Y, last.Y), Math.Max(first.X, last.X), Math.Min(first.Y, last.Y));
                case TrackMode.Circle:
                    var radius = Math.Sqrt(Math.Pow(last.X - first.X, 2) + Math.Pow(last.Y - first.Y, 2));
                    return Ellipse(first.X - radius, first.Y - radius, 2 * radius, 2 * radius);
                case TrackMode.Ellipse:
                    return Ellipse(Math.Min(first.X, last.X), Math.Min(first.Y, last.Y), Math.Abs(last.X - first.X), Math.Abs(last.Y - first.Y));
                default:
                    return null;
            }
        }

        internal void MouseDown(PointShape worldPoint)
        {
            var vertex = new Vertex(worldPoint.X, worldPoint.Y);
            switch (TrackMode)
            {
                case TrackMode.None:
                    return;
                case TrackMode.Point:
                    AddVertex(vertex);
                    EndTracking();
                    return;
                case TrackMode.Line:
                case TrackMode.Polygon:
                    AddVertex(vertex);
                    return;
                default:
                    if (!IsTracking)
                        AddVertex(vertex);
                    return;
            }
        }

        internal void MouseMove(PointShape worldPoint)
        {
            if (!IsTracking)
                return;
            _mousePosition = new Vertex(worldPoint.X, worldPoint.Y);
            Refresh();
        }

        internal void MouseUp(PointShape worldPoint)
        {
            if (!IsTracking || TrackMode == TrackMode.Line || TrackMode == TrackMode.Polygon)
                return;
            _mousePosition = new Vertex(worldPoint.X, worldPoint.Y);
            EndTracking();
        }

        internal void MouseDoubleClick()
        {
            if (IsTracking && (TrackMode == TrackMode.Line || TrackMode == TrackMode.Polygon))
            {
                _mousePosition = null;
                EndTracking();
            }
        }

        protected override void DrawCore(RectangleShape targetExtent, OverlayRefreshType refreshType) => DrawLayers(new Layer[] { TrackShapeLayer }, targetExtent);

        private void AddVertex(Vertex vertex)
        {
            if (!IsTracking)
                TrackStarted?.Invoke(this, new TrackStartedTrackInteractiveOverlayEventArgs(new PointShape(vertex.X, vertex.Y)));
            _vertices.Add(vertex);
            VertexAdded?.Invoke(this, new VertexAddedTrackInteractiveOverlayEventArgs(vertex));
        }

        private void EndTracking()
        {
            var shape = GetTrackingShape();
            TrackShapeLayer.InternalFeatures.Add(new Feature(shape));
            TrackEnded?.Invoke(this, new TrackEndedTrackInteractiveOverlayEventArgs(shape));
            _vertices.Clear();
            _mousePosition = null;
            Refresh();
        }

        private static BaseShape Ellipse(double minX, double minY, double width, double height)
        {
            var factory = new GeometricShapeFactory(BaseShape.Factory) { Base = new NetTopologySuite.Geometries.Coordinate(minX, minY), Width = width, Height = height };
            return BaseShape.FromGeometry(factory.CreateEllipse());
        }
    }

    /// <summary>
    /// Holds the shapes being edited and their move, rotate and resize handles.
    /// </summary>
    public class EditInteractiveOverlay : InteractiveOverlay
    {
        public InMemoryFeatureLayer EditShapesLayer { get; } = new InMemoryFeatureLayer();

        public InMemoryFeatureLayer DragControlPointsLayer { get; } = new InMemoryFeatureLayer();

        public InMemoryFeatureLayer RotateControlPointsLayer { get; } = new InMemoryFeatureLayer();

        public InMemoryFeatureLayer ResizeControlPointsLayer { get; } = new InMemoryFeatureLayer();

        /// <summary>
        /// One move handle at the centre of each shape's bounding box, a resize handle at its lower
        /// right and a rotate handle at its upper right.
        /// </summary>
        public void CalculateAllControlPoints()
        {
            DragControlPointsLayer.Clear();
            RotateControlPointsLayer.Clear();
            ResizeControlPointsLayer.Clear();
            foreach (var box in EditShapesLayer.InternalFeatures.Select(f => f.GetBoundingBox()))
            {
                DragControlPointsLayer.InternalFeatures.Add(new Feature(box.GetCenterPoint()));
                ResizeControlPointsLayer.InternalFeatures.Add(new Feature(box.LowerRightPoint.X, box.LowerRightPoint.Y));
                RotateControlPointsLayer.InternalFeatures.Add(new Feature(box.LowerRightPoint.X, box.UpperLeftPoint.Y));
            }
        }

        protected override void DrawCore(RectangleShape targetExtent, OverlayRefreshType refreshType) =>
            DrawLayers(new Layer[] { EditShapesLayer, DragControlPointsLayer, RotateControlPointsLayer, ResizeControlPointsLayer }, targetExtent);
    }
}
