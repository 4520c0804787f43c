/*
 * Turns the map's scale line on or off through its IsEnabled flag.
 */
namespace Core.Map.MapElement
{
    public class ScaleBar : MapElement
    {
        public ScaleBar(MapControl mapControl) : base(mapControl)
        { }

        public override void Show()
        {
            MapControl.MapTools.ScaleLine.IsEnabled = true;
        }

        public override void Hide()
        {
            MapControl.MapTools.ScaleLine.IsEnabled = false;
        }
    }
}
