using System.Linq;
using System.Windows;
using Core.Contract.Extensions;
using Core.Contract.Params;
using ThinkGeo.Core;

namespace Core.Map.Overlays
{
    public partial class MeasureTrackInteractiveOverlay
    {
        /// <summary>
        /// Measures the shape being tracked, or once a track has ended the last tracked shape:
        /// a line by its length, an area by its area, and raises MeasurementChanged. With a
        /// background the map is in the background's projection, so the shape is first moved back
        /// to the project's projection and measured in meters; otherwise it is measured in the map
        /// unit. The tracked feature's "length" column, which the labels show, gets the amount.
        /// </summary>
        private void UpdateTrackingFeature()
        {
            Feature trackedFeature = null;
            var shape = GetTrackingShape();
            if (shape == null)
            {
                trackedFeature = TrackShapeLayer.InternalFeatures.LastOrDefault();
                shape = trackedFeature?.GetShape();
            }

            if (_wmsEnabled && shape != null)
            {
                shape = shape.Project(new ProjectionArgs(ProjectionDefinitions.WmsProjectionId, _projectProjection));
            }

            var unit = _wmsEnabled ? GeographyUnit.Meter : _mapUnit;
            MeasurementChangedEventArgs args;
            switch (shape)
            {
                case AreaBaseShape area:
                    args = new MeasurementChangedEventArgs(area.GetArea(unit, AreaUnit.SquareMeters), MeasurementType.Area);
                    break;
                case LineBaseShape line:
                    args = new MeasurementChangedEventArgs(line.GetLength(unit, DistanceUnit.Meter), MeasurementType.Distance);
                    break;
                default:
                    return;
            }

            var boundingBox = shape.GetBoundingBox();
            args.BoundingBox = new Size(boundingBox.Width, boundingBox.Height);
            if (trackedFeature != null)
            {
                trackedFeature.ColumnValues["length"] = args.ToMetricString();
            }

            MeasurementChanged?.Invoke(this, args);
        }
    }
}
