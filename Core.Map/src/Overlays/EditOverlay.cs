/*
 * Edit overlay with red styling for the shapes being edited and packaged 16 pixel icons for the
 * drag, rotate and resize handles. The handle icons are set on each handle layer's first zoom
 * level.
 */
using System;
using System.Windows;
using ThinkGeo.Core;

namespace Core.Map.Overlays
{
    internal class EditOverlay : EditInteractiveOverlay
    {
        public EditOverlay()
        {
            EditShapesLayer.ZoomLevelSet = GetZoomLevelSet();
            DragControlPointsLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = new PointStyle(new GeoImage(Application.GetResourceStream(new Uri("pack://application:,,,/Resources/Images/Icons/drawMove_16.png")).Stream));
            RotateControlPointsLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = new PointStyle(new GeoImage(Application.GetResourceStream(new Uri("pack://application:,,,/Resources/Images/Icons/rotate_16.png")).Stream));
            ResizeControlPointsLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = new PointStyle(new GeoImage(Application.GetResourceStream(new Uri("pack://application:,,,/Resources/Images/Icons/resize_16.png")).Stream));
        }

        /// <summary>
        /// Builds one style on zoom level 1 and applies it through level 20. It uses red circle
        /// points of size 4, a 1 pixel red line, and a red area fill with alpha 20 (out of 255, so
        /// nearly transparent) under an opaque red outline. Labels come from the "length" column in
        /// italic 10 point Arial.
        /// </summary>
        public ZoomLevelSet GetZoomLevelSet()
        {
            var zoomLevelSet = new ZoomLevelSet
            {
                ZoomLevel01 =
                {
                    DefaultPointStyle =
                        PointStyle.CreateSimplePointStyle(PointSymbolType.Circle, GeoColors.Red, 4f),
                    DefaultLineStyle = LineStyle.CreateSimpleLineStyle(GeoColors.Red, 1f, false),
                    DefaultAreaStyle = AreaStyle.CreateSimpleAreaStyle(GeoColor.FromArgb(20, new GeoColor(GeoColors.Red.AlphaComponent, GeoColors.Red.RedComponent, GeoColors.Red.GreenComponent, GeoColors.Red.BlueComponent)), GeoColor.FromArgb(GeoColors.Red.AlphaComponent, GeoColors.Red.RedComponent, GeoColors.Red.GreenComponent, GeoColors.Red.BlueComponent)),
                    ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20,
                    DefaultTextStyle = new TextStyle("length", new GeoFont("Arial", 10, DrawingFontStyles.Italic), new GeoSolidBrush(GeoColors.Black))
                }
            };
            zoomLevelSet.ZoomLevel01.DefaultTextStyle.TextLineSegmentRatio = 100;
            zoomLevelSet.ZoomLevel01.DefaultTextStyle.YOffsetInPixel = 10;

            zoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            return zoomLevelSet;
        }
    }
}
