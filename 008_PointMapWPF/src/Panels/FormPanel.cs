using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PointMap.Wpf.Panels
{
    /// <summary>
    /// Meant to lay children in rows whose sizes come from RowLayout, e.g. {2} means two controls
    /// per row.
    /// </summary>
    public class FormPanel : StackPanel
    {
        #region Properties

        #region Dependency Properties

        public static readonly DependencyProperty RowLayoutProperty =
            DependencyProperty.Register("RowLayout",
            typeof(Int32[]), typeof(FormPanel),
            new UIPropertyMetadata(new int[] {2}));

        public Int32[] RowLayout
        {
            get { return (Int32[])GetValue(RowLayoutProperty); }
            set { SetValue(RowLayoutProperty, value); }
        }

        #endregion

        #endregion

        #region ControlMethods

        protected override Size ArrangeOverride(Size finalSize)
        {
            var rowCount = RowLayout.Length;

            // Integer division; throws DivideByZeroException when the last entry is 0, and an
            // empty RowLayout throws on Last().
            var controlsPerLastRow = (this.Children.Count - RowLayout.Sum()) / RowLayout.Last();

            int index = 0;
            foreach (var rowName in RowLayout)
            {
                var uniformGrid = new UniformGrid();
                uniformGrid.Columns = rowName;

                // Takes each row's count from Children in order; fewer children than
                // RowLayout.Sum() throws ArgumentOutOfRangeException.
                for (int n = 0; n < rowName; n++)
                {
                    // Each element is still a child of this panel, so adding it to a second parent
                    // throws InvalidOperationException.
                    uniformGrid.Children.Add(this.Children[index]);
                    index++;
                }

                uniformGrid.Arrange(new Rect(new Point(0, 0), uniformGrid.DesiredSize));
            }

            return base.ArrangeOverride(finalSize);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }

        #endregion
    }
}
