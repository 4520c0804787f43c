using System.Linq;
using Core.Contract.Params;
using ThinkGeo.Core;
using Core.Contract.Extensions;

namespace Core.Map.Overlays
{
    /// <summary>
    /// An overlay class that provides mass editing
    /// </summary>
    public class TimetableEditorOverlay : LayerOverlay
    {
        private readonly MapViewBase _mapControl;
        /// <summary>
        /// The overlay owns a single layer, and that layer holds at most the current buffered line.
        /// </summary>
        private readonly InMemoryFeatureLayer _layer = new InMemoryFeatureLayer();
        private const string MassEditingOverlayKey = "MassEditingOverlay";

        /// <summary>
        /// Gets the buffered line shape.
        /// </summary>
        public AreaBaseShape BufferedLine { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimetableEditorOverlay" /> class.
        /// </summary>
        /// <param name="mapControl">The map control.</param>
        public TimetableEditorOverlay(MapViewBase mapControl)
        {
            _mapControl = mapControl;
            _layer.ZoomLevelSet = GetZoomLevelSet();
            Layers.Add(_layer);
            // The constructor registers the overlay on the map under a fixed key, so only one
            // instance can be registered at a time; Dispose removes it again.
            _mapControl.Overlays.Add(MassEditingOverlayKey, this);
        }

        /// <summary>
        /// Sets the buffered line.
        /// </summary>
        /// <param name="areaShape">The area shape.</param>
        public void SetBufferedLine(AreaBaseShape areaShape)
        {
            if (areaShape == null)
            {
                ClearShapes();
                return;
            }
            // Replaces the old shape rather than adding to it; unlike ClearShapes, this does not
            // refresh the overlay.
            _layer.InternalFeatures.Clear();
            _layer.InternalFeatures.Add(new Feature(areaShape));
            BufferedLine = areaShape;
        }

        /// <summary>
        /// Clears the shapes.
        /// </summary>
        public void ClearShapes()
        {
            BufferedLine = null;
            _layer.Clear();
            Refresh();
        }

        /// <summary>
        /// Projects the features onto another coordinate system.
        /// </summary>
        /// <param name="projectionArgs">The projection arguments.</param>
        public void ApplyProjection(ProjectionArgs projectionArgs)
        {
            // BufferedLine is projected separately, since nothing here ties it to the feature that
            // the layer holds.
            _layer.InternalFeatures.Project(projectionArgs);
            BufferedLine = BufferedLine?.Project(projectionArgs) as AreaBaseShape;
        }

        /// <summary>
        /// Determines whether this instance has features.
        /// </summary>
        /// <returns><c>true</c> if this instance has features; otherwise, <c>false</c>.</returns>
        public bool HasFeature()
        {
            return _layer.InternalFeatures.Any();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _mapControl.Overlays.Remove(MassEditingOverlayKey);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets a <see cref="ZoomLevelSet" /> with settings set up for editing sectors.
        /// </summary>
        private ZoomLevelSet GetZoomLevelSet()
        {
            var bufferLineStyle = LineStyle.CreateSimpleLineStyle(new GeoColor(180, GeoColors.Blue), 3, false);
            var bufferFromAreaStyle = AreaStyle.CreateSimpleAreaStyle(new GeoColor(90, GeoColors.Blue), GeoColors.Black);

            var zoomLevelSet = new ZoomLevelSet
            {
                ZoomLevel01 =
                {
                    DefaultLineStyle = bufferLineStyle,
                    DefaultAreaStyle = bufferFromAreaStyle,
                    ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20,
                }
            };
            return zoomLevelSet;
        }
    }
}
