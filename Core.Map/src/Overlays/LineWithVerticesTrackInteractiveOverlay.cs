using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Core.Contract.Extensions;
using ThinkGeo.Core;

namespace Core.Map.Overlays
{
    /// <summary>
    /// Line-tracking overlay that marks each added vertex as a point feature. When tracking ends it
    /// keeps the line and raises OnLineGenerated with a polygon that buffers the line by
    /// BufferDistance meters. Starting a new track clears the earlier shapes and raises
    /// OnLineGenerated with null, so listeners drop the old buffer. Changing BufferDistance after a
    /// line exists raises the event again with a new buffer.
    /// </summary>
    public class LineWithVerticesTrackInteractiveOverlay : TrackInteractiveOverlay, INotifyPropertyChanged
    {
        private LineBaseShape _trackedLine;
        private int _bufferDistance = 10;

        public LineWithVerticesTrackInteractiveOverlay()
        {
            TrackMode = TrackMode.Line;
            TrackShapeLayer.Open();
            TrackShapeLayer.ZoomLevelSet = GetZoomLevelSet();
            VertexAdded += LineTrackOverlay_VertexAdded;
            // Clears the vertex points and, through ClearShapes, sets TrackedLine to null and
            // sends a null polygon, so nothing from the earlier line stays.
            TrackStarted += (sender, args) =>
            {
                TrackShapeLayer.Clear();
                ClearShapes();
            };
            TrackEnded += LineTrackOverlay_TrackEnded;
        }

        public LineBaseShape TrackedLine
        {
            get => _trackedLine;
            private set => SetField(ref _trackedLine, value);
        }

        public event EventHandler<AreaBaseShape> OnLineGenerated;

        /// <summary>
        /// Buffer width in meters, 10 by default. A new value re-buffers only when a line has been
        /// tracked, and an unchanged value does nothing.
        /// </summary>
        public int BufferDistance
        {
            get => _bufferDistance;
            set
            {
                if (_bufferDistance == value)
                {
                    return;
                }

                _bufferDistance = value;
                if (TrackedLine is null)
                {
                    return;
                }

                AddBufferedLine();
            }
        }

        /// <summary>
        /// Listeners receive null from OnLineGenerated to show there is no buffered shape now.
        /// </summary>
        public void ClearShapes()
        {
            TrackedLine = null;
            TrackShapeLayer.Clear();
            Refresh();
            OnLineGenerated?.Invoke(this, null);
        }

        /// <summary>
        /// Projects both the vertex features and the kept line. If the projected shape is not a
        /// LineBaseShape, the "as" cast leaves TrackedLine null.
        /// </summary>
        public void ApplyProjection(Contract.Params.ProjectionArgs projectionArgs)
        {
            TrackShapeLayer.InternalFeatures.Project(projectionArgs);
            TrackedLine = TrackedLine?.Project(projectionArgs) as LineBaseShape;
        }

        private void LineTrackOverlay_TrackEnded(object sender, TrackEndedTrackInteractiveOverlayEventArgs e)
        {
            TrackedLine = (LineBaseShape)GetTrackingShape();
            AddBufferedLine();
        }

        /// <summary>
        /// Buffers the kept line with map units treated as meters and distance in meters; for
        /// example, 10 gives a polygon reaching 10 m on each side of the line.
        /// </summary>
        private void AddBufferedLine()
        {
            var bufferedPolygon =
                TrackedLine.Buffer(BufferDistance, GeographyUnit.Meter, DistanceUnit.Meter);
            OnLineGenerated?.Invoke(this, bufferedPolygon);
        }

        /// <summary>
        /// Each added vertex becomes its own point feature, so vertices are drawn as squares along
        /// the tracked line.
        /// </summary>
        private void LineTrackOverlay_VertexAdded(object sender, VertexAddedTrackInteractiveOverlayEventArgs e)
        {
            TrackShapeLayer.InternalFeatures.Add(new Feature(e.AddedVertex));
        }

        /// <summary>
        /// A semi-transparent blue line (alpha 180) of 3 pixels with a custom dash, and vertices as
        /// white 10 pixel squares with a 2 pixel black border, applied from level 1 through level
        /// 20.
        /// </summary>
        private ZoomLevelSet GetZoomLevelSet()
        {
            var zoomLevelSet = new ZoomLevelSet();
            var trackingLineStyle = LineStyle.CreateSimpleLineStyle(new GeoColor(180, GeoColors.Blue), 3F, false);
            trackingLineStyle.CenterPen.DashStyle = LineDashStyle.Custom;
            var trackingPointStyle = PointStyle.CreateSimpleSquareStyle(GeoColors.White, 10, GeoColors.Black, 2);
            zoomLevelSet.ZoomLevel01.DefaultLineStyle = trackingLineStyle;
            zoomLevelSet.ZoomLevel01.DefaultPointStyle = trackingPointStyle;
            zoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            return zoomLevelSet;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the field and raises PropertyChanged only when the value differs by the type's
        /// default equality, and returns whether it changed.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
