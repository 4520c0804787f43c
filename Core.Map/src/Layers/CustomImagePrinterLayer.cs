/*
 * A printer image layer that stretches its image over the layer's bounding box. It turns the box's
 * world width and height into screen points at the current scale and draws the image centered on
 * the box.
 */
using ThinkGeo.Core;
using System.Collections.ObjectModel;

namespace Core.Map.Layers
{
    public class CustomImagePrinterLayer : ImagePrinterLayer
    {
        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            var pointsPerGeographyUnit = PrinterHelper.GetPointsPerGeographyUnit(canvas.MapUnit);
            // World size times points per map unit, divided by the scale, gives points on the
            // canvas.
            var widthInPixel = (float)(GetBoundingBox().Width * pointsPerGeographyUnit / canvas.CurrentScale);
            var heightInPixel = (float)(GetBoundingBox().Height * pointsPerGeographyUnit / canvas.CurrentScale);
            canvas.DrawWorldImage(Image, GetBoundingBox().GetCenterPoint().X, GetBoundingBox().GetCenterPoint().Y, widthInPixel, heightInPixel, DrawingLevel.LevelOne);
        }
    }
}
