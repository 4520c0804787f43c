/*
 * Track overlay for measuring. It stores the map unit, WMS flag and project projection passed in,
 * and gives the track layer a "templength" column. DrawCore updates the tracking feature before
 * each base draw, so the drawn shape matches the current state.
 */
using ThinkGeo.Core;
using Core.Service.Styles;

namespace Core.Map.Overlays
{
    public partial class MeasureTrackInteractiveOverlay : TrackInteractiveOverlay
    {
        private readonly GeographyUnit _mapUnit;
        private readonly int _projectProjection;
        private readonly bool _wmsEnabled;

        public MeasureTrackInteractiveOverlay(GeographyUnit mapUnit, bool wmsEnabled = false, int projectProjection = 0)
        {
            _mapUnit = mapUnit;
            _wmsEnabled = wmsEnabled;
            _projectProjection = projectProjection;
            TrackShapeLayer.Open();
            TrackShapeLayer.Columns.Add(new FeatureSourceColumn("templength"));
            TrackShapeLayer.ZoomLevelSet = GetZoomLevelSet();
        }

        public event MeasurementChangedEventHandler MeasurementChanged;

        protected override void DrawCore(RectangleShape targetExtent, OverlayRefreshType refreshType)
        {
            UpdateTrackingFeature();
            base.DrawCore(targetExtent, refreshType);
        }

        /// <summary>
        /// Line and area styles take their color from the MeasurementColor setting string. The line
        /// is 6 pixels wide, and labels come from the "length" column in bold 10 point Arial, black
        /// on a white mask and kept horizontal along lines. The style applies from level 1 through
        /// level 20.
        /// </summary>
        public ZoomLevelSet GetZoomLevelSet()
        {
            var zoomLevelSet = new ZoomLevelSet();
            var geoColor = GeoColorConverter.FromColorString(Contract.Properties.Settings.Default.MeasurementColor);
            var lineStyle = LineStyle.CreateSimpleLineStyle(geoColor, 6F, false);
            var areaStyle = AreaStyle.CreateSimpleAreaStyle(geoColor);
            var textStyle = TextStyle.CreateMaskTextStyle("length", "Arial", 10, DrawingFontStyles.Bold, GeoColors.Black, GeoColors.White);
            textStyle.ForceHorizontalLabelForLine = true;
            zoomLevelSet.ZoomLevel01.DefaultLineStyle = lineStyle;
            zoomLevelSet.ZoomLevel01.DefaultAreaStyle = areaStyle;
            zoomLevelSet.ZoomLevel01.DefaultTextStyle = textStyle;
            zoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            return zoomLevelSet;
        }

        public delegate void MeasurementChangedEventHandler(object sender, MeasurementChangedEventArgs args);
    }
}
