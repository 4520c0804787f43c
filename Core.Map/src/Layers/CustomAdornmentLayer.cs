/*
 * A map adornment that draws a scalable, rotatable image in one corner of the screen, with an
 * optional unrotated frame image drawn over it at the same spot. DrawCore works out the drawn size
 * from SizePercentage and picks a center point from Position with a 10 pixel margin from the
 * edges.
 */
using ThinkGeo.Core;
using System.Collections.ObjectModel;

namespace Core.Map.Layers
{
    public class CustomAdornmentLayer : AdornmentLayer
    {
        /// <summary>
        /// This constructor leaves FrameImage null, so only the needle is drawn.
        /// </summary>
        public CustomAdornmentLayer(GeoImage needleImage, Common.Enumerations.Position position, double sizePercentage)
        {
            NeedleImage = needleImage;
            Position = position;
            SizePercentage = sizePercentage;
        }

        public CustomAdornmentLayer(GeoImage needleImage, GeoImage frameImage, Common.Enumerations.Position position, double sizePercentage)
        {
            NeedleImage = needleImage;
            FrameImage = frameImage;
            Position = position;
            SizePercentage = sizePercentage;
        }

        public GeoImage NeedleImage { get; set; }
        public GeoImage FrameImage { get; set; }
        public float RotateAngle { get; set; }
        public Common.Enumerations.Position Position { get; set; }
        public double SizePercentage { get; set; }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            var xShiftInPixel = 0;
            var yShiftInPixel = 0;
            // SizePercentage is a percentage of the image's own size; for example, 50 with a 200
            // by 120 image gives 100 by 60 pixels.
            var imageWidth = (int)(SizePercentage * NeedleImage.Width / 100);
            var imageHeight = (int)(SizePercentage * NeedleImage.Height / 100);
            // The shift values are the image's center point, so half the size plus 10 keeps a 10
            // pixel gap. For example, TopLeft with a 100 by 60 image gives (60, 40). A Position
            // not listed here leaves (0, 0), which centers the image on the canvas's top-left
            // corner.
            switch (Position)
            {
                case Common.Enumerations.Position.TopLeft:
                    xShiftInPixel = imageWidth / 2 + 10;
                    yShiftInPixel = imageHeight / 2 + 10;
                    break;
                case Common.Enumerations.Position.TopRight:
                    xShiftInPixel = (int)canvas.Width - imageWidth / 2 - 10;
                    yShiftInPixel = imageHeight / 2 + 10;
                    break;
                case Common.Enumerations.Position.BottomLeft:
                    xShiftInPixel = imageWidth / 2 + 10;
                    yShiftInPixel = (int)canvas.Height - imageHeight / 2 - 10;
                    break;
                case Common.Enumerations.Position.BottomRight:
                    xShiftInPixel = (int)canvas.Width - imageWidth / 2 - 10;
                    yShiftInPixel = (int)canvas.Height - imageHeight / 2 - 10;
                    break;
            }

            // Only the needle gets RotateAngle; the frame is drawn afterwards with angle 0, so it
            // stays upright on top.
            canvas.DrawScreenImage(NeedleImage, xShiftInPixel, yShiftInPixel, imageWidth, imageHeight, DrawingLevel.LevelFour, 0, 0, RotateAngle);
            if (FrameImage != null)
                canvas.DrawScreenImage(FrameImage, xShiftInPixel, yShiftInPixel, imageWidth, imageHeight, DrawingLevel.LevelFour, 0, 0, 0);
        }
    }
}
