using Core.Contract.Sources;
using Core.Contract.Styles.Interfaces;
using ThinkGeo.Core;

namespace Core.Service.Styles
{
    /// <summary>
    /// The map's drawing styles: one style for every zoom level, by the kind of features (points
    /// as circles, lines, areas with a see-through fill); a sector is drawn like its source.
    /// </summary>
    public class GeoStyleService : IGeoStyleService
    {
        public ZoomLevelSet GetZoomLevelSet(Core.Contract.Sector.Sector sector)
        {
            return GetZoomLevelSet((sector.Parent as VectorSource)?.VectorType ?? VectorType.Undifiend);
        }

        public ZoomLevelSet GetZoomLevelSet(VectorSource vectorSource)
        {
            return GetZoomLevelSet(vectorSource.VectorType);
        }

        private static ZoomLevelSet GetZoomLevelSet(VectorType vectorType)
        {
            var color = GeoColors.Blue;
            var zoomLevelSet = new ZoomLevelSet();
            var zoomLevel = zoomLevelSet.ZoomLevel01;
            if (vectorType == VectorType.Point || vectorType == VectorType.Undifiend)
            {
                zoomLevel.DefaultPointStyle = PointStyle.CreateSimplePointStyle(PointSymbolType.Circle, color, 6);
            }

            if (vectorType == VectorType.Line || vectorType == VectorType.Undifiend)
            {
                zoomLevel.DefaultLineStyle = LineStyle.CreateSimpleLineStyle(color, 2, false);
            }

            if (vectorType == VectorType.Area || vectorType == VectorType.Undifiend)
            {
                zoomLevel.DefaultAreaStyle = AreaStyle.CreateSimpleAreaStyle(new GeoColor(60, color), color);
            }

            zoomLevel.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            return zoomLevelSet;
        }
    }
}
