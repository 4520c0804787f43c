/*
 * Panel that places its children evenly around an ellipse centered in the panel, each child
 * centered on its point.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

namespace PointMap.Wpf.Panels
{
    public class RadialPanel : Panel
    {
        #region Protected
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement element in this.Children)
            {
                element.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            }

            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.Children.Count == 0) { return finalSize; }

            var position = 0.0;        
            // Angle step in radians, 2π divided by the child count; the first child sits at angle
            // 0, right of center, and the minus on Sin makes later ones go counterclockwise. With
            // 4 children in 240x240 the radius is 100 and the first two centers are (220, 120) and
            // (120, 20).
            var offset = (360.0 / this.Children.Count) * (Math.PI / 180);

            var width = finalSize.Width / 2.4;
            var height = finalSize.Height / 2.4;

            foreach (UIElement element in this.Children)
            {
                Point radialOffsetPosition = new Point(Math.Cos(position) * width, -Math.Sin(position) * height);
                Point adjustedPosition = new Point((finalSize.Width / 2) + radialOffsetPosition.X - element.DesiredSize.Width / 2, (finalSize.Height / 2) + radialOffsetPosition.Y - element.DesiredSize.Height / 2);

                element.Arrange(new Rect(adjustedPosition.X, adjustedPosition.Y, element.DesiredSize.Width, element.DesiredSize.Height));

                position += offset;
            }

            return finalSize;
        }

        #endregion
    }
}
