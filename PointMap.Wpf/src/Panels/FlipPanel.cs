/*
 * Panel subclass whose measure and arrange passes go straight to the base implementations without
 * adding layout of their own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PointMap.Wpf.Panels
{
    public class FlipPanel : Panel
    {
        protected override Size ArrangeOverride(Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }
    }
}
