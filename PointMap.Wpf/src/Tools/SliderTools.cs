/*
 * Attached property that, set to true on a Slider, makes dragging with the left button held act
 * like a stream of fresh presses, so the slider reacts at each pointer position as it does to a
 * click there.
 */
using System.Windows;
using System.Windows.Controls;

namespace PointMap.Wpf.Tools
{
    public class SliderTools : DependencyObject
    {
        public static readonly DependencyProperty MoveToPointOnDragProperty =
        DependencyProperty.RegisterAttached("MoveToPointOnDrag", typeof(bool),
        typeof(SliderTools), new PropertyMetadata
        {
            PropertyChangedCallback = ((obj, changeEvent) =>
            {
                // The target must be a Slider; attaching to any other element throws at this cast.
                var slider = (Slider)obj;

                if ((bool)changeEvent.NewValue)
                {
                    slider.MouseMove += (obj2, mouseEvent) =>
                    {
                        if (mouseEvent.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                        {
                            // Raises a synthetic PreviewMouseLeftButtonDown carrying the move's
                            // device, timestamp and source, so the slider handles it as a new
                            // press.
                            slider.RaiseEvent(new System.Windows.Input.MouseButtonEventArgs(mouseEvent.MouseDevice, mouseEvent.Timestamp, 
                                System.Windows.Input.MouseButton.Left) 
                                { RoutedEvent = Slider.PreviewMouseLeftButtonDownEvent, Source = mouseEvent.Source });
                        }
                    };
                }
            })
        });
        public static bool GetMoveToPointOnDrag(DependencyObject obj)
        {
            return (bool)obj.GetValue(MoveToPointOnDragProperty);
        }


        public static void SetMoveToPointOnDrag(DependencyObject obj, bool value)
        {
            obj.SetValue(MoveToPointOnDragProperty, value);
        }
    }
}
