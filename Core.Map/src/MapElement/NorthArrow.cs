/*
 * North arrow drawn through a CustomAdornmentLayer in the bottom-right corner of the map's
 * adornment overlay. The constructor adds the layer hidden with the packaged arrow image. Show
 * first loads the image path from the publishing settings, then makes the layer visible and
 * refreshes, and Hide only hides the layer and refreshes.
 */
using Core.Contract;
using Core.Contract.Setting.ApplicationSettings;
using Core.Map.Layers;
using ThinkGeo.Core;
using System;
using System.Windows;
using System.Windows.Interop;
using System.IO;
using Application = System.Windows.Application;

namespace Core.Map.MapElement
{
    public class NorthArrow : MapElement
    {
        private const double MaxNorthArrowSize = 100;
        private const string ResourcesImagesNorthArrowPng = "pack://application:,,,/Core.Map;component/Resources/north_arrow.png";
        private readonly CustomAdornmentLayer _northArrow;
        private string _currentImagePath = ResourcesImagesNorthArrowPng;

        public NorthArrow(MapControl mapControl) : base(mapControl)
        {
            var resourceStream = Application.GetResourceStream(new Uri(ResourcesImagesNorthArrowPng)).Stream;
            _northArrow = new CustomAdornmentLayer(new GeoImage(resourceStream), Common.Enumerations.Position.BottomRight, MaxNorthArrowSize)
            {
                IsVisible = false
            };
            // The layer is added under the key "NorthArrow" only if that key is free; if it is
            // taken, the layer already there is kept.
            if (!MapControl.AdornmentOverlay.Layers.Contains("NorthArrow"))
                MapControl.AdornmentOverlay.Layers.Add("NorthArrow", _northArrow);
        }

        public override void Show()
        {
            SetNorthingImage();
            _northArrow.IsVisible = true;
            MapControl.AdornmentOverlay.Refresh();
        }

        public override void Hide()
        {
            _northArrow.IsVisible = false;
            MapControl.AdornmentOverlay.Refresh();
        }

        private void SetNorthingImage()
        {
            var imagePath = ApplicationLifeTimeService.CurrentSettings.PublishingSettings.NorthingArrowPath;
            // A null or empty setting falls back to the packaged image.
            if (string.IsNullOrEmpty(imagePath))
            {
                imagePath = ResourcesImagesNorthArrowPng;
            }

            // Reloading and rescaling are skipped when the path hasn't changed since the last
            // load.
            if (_currentImagePath == imagePath)
            {
                return;
            }

            _currentImagePath = imagePath;
            _northArrow.NeedleImage =
                imagePath.StartsWith("pack://application", System.StringComparison.InvariantCultureIgnoreCase) ? new GeoImage(Application.GetResourceStream(new Uri(imagePath)).Stream) : new GeoImage(imagePath);
            // Scales the longer side to 100 pixels. For example, a 200 by 400 image gives min(0.5,
            // 0.25) × 100 = 25 percent, which is drawn at 50 by 100.
            _northArrow.SizePercentage =
                Math.Min((MaxNorthArrowSize / _northArrow.NeedleImage.Height), (MaxNorthArrowSize / _northArrow.NeedleImage.Width)) * MaxNorthArrowSize;
        }
    }
}
