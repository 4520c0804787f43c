/*
 * Panel that stacks its children vertically at their desired size, each overlapping the previous
 * by Offset pixels, filling downward from the top or upward from the bottom; later children draw
 * over earlier ones unless z-order is set otherwise.
 */
using System;

using System.Windows;
using System.Windows.Controls;

namespace PointMap.Wpf.Panels
{
    public class OverlapPanel : Panel
    {

        #region Fields

        #region Protected Fields

        private double _offset;
        private FillDirection _direction;

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Offset and Direction are plain CLR properties, so changing them does not by itself
        /// trigger a new layout pass.
        /// </summary>
        public Double Offset { get { return _offset; }  set { _offset = value; } }

        public enum FillDirection
        {
            TopToBottom,
            BottomToTop
        }

        public FillDirection Direction { get { return _direction; } set { _direction = value; } }

        #endregion

        #region Constructor

        public OverlapPanel()
        {
            _offset = 0;
            _direction = FillDirection.TopToBottom;
        }

        #endregion

        #region ControlMethods

        protected override Size ArrangeOverride(Size finalSize)
        {
            var panelWidth = finalSize.Height;
            var position = new Point();

            var elementCount = this.Children.Count;


            switch (this.Direction)
            {
                case FillDirection.TopToBottom:

                    position = new Point(0, 0);

                    foreach (UIElement element in this.Children)
                    {
                        var desiredSize = element.DesiredSize;
                        element.Arrange(new Rect(position, desiredSize));
                        // Each next top edge moves down by the child's height minus Offset:
                        // heights of 40 with Offset 10 put children at Y 0, 30 and 60.
                        position.Y = position.Y + desiredSize.Height - _offset;

                    }

                    break;

                case FillDirection.BottomToTop:

                    position = new Point(0, finalSize.Height);

                    foreach (UIElement element in this.Children)
                    {
                        var desiredSize = element.DesiredSize;
                        // Subtract the height before arranging, then add Offset back: in a
                        // 200-high panel with 40-high children and Offset 10 the tops are 160, 130
                        // and 100.
                        position.Y = position.Y - desiredSize.Height;

                        element.Arrange(new Rect(position, desiredSize));
                        position.Y = position.Y + _offset;
                    }

                    break;

            }


            return finalSize;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Under infinite space the panel reports Size.Empty without measuring its children, so
            // they keep whatever DesiredSize they last had.
            if (availableSize.Width == double.PositiveInfinity || availableSize.Height == double.PositiveInfinity)
            {
                return Size.Empty;
            }

            foreach (UIElement element in Children)
            {
                element.Measure(availableSize);
            }

            return availableSize;
        }

        #endregion
    }
}
