/*
 * Shows or hides the map's pan and zoom bar by setting its WPF visibility. Collapsed also frees
 * its layout space.
 */
using System.Windows;

namespace Core.Map.MapElement
{
    public class PanZoomBar : MapElement
    {
        public PanZoomBar(MapControl mapControl) : base(mapControl)
        {
        }

        public override void Show()
        {
            MapControl.MapTools.PanZoomBar.Visibility = Visibility.Visible;
        }

        public override void Hide()
        {
            MapControl.MapTools.PanZoomBar.Visibility = Visibility.Collapsed;
        }
    }
}
