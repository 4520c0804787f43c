/*
 * StackPanel that lays its children out as a form grid: RowLayout gives how many children share
 * each row, each row splits the full width equally, and the last row's count repeats for however
 * many children remain. Heights come from the StackPanel measure pass.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PointMap.Wpf.Panels
{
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

            // Extra rows needed at the last row's size for children RowLayout does not cover;
            // RowLayout must be non-empty. With RowLayout {2, 3} and 9 children this is (9 - 5) /
            // 3 = 1, so rows 2, 3, 3, 3 are walked for 11 slots, and unused slots or rows add no
            // height.
            var controlsPerLastRow = (this.Children.Count - RowLayout.Sum()) / RowLayout.Last();

            int index = 0;
            double y = 0;
            foreach (var rowName in RowLayout.Concat(Enumerable.Repeat(RowLayout.Last(), Math.Max(0, controlsPerLastRow) + 1)))
            {
                var columnWidth = rowName > 0 ? finalSize.Width / rowName : 0;
                double rowHeight = 0;

                // Takes each row's count from Children in order, stopping when the children run out.
                for (int n = 0; n < rowName && index < this.Children.Count; n++)
                {
                    // Each element stays a child of this panel and is arranged in its cell of the row.
                    var child = this.Children[index];
                    child.Arrange(new Rect(new Point(n * columnWidth, y), new Size(columnWidth, child.DesiredSize.Height)));
                    rowHeight = Math.Max(rowHeight, child.DesiredSize.Height);
                    index++;
                }

                y += rowHeight;
            }

            return finalSize;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }

        #endregion
    }
}
