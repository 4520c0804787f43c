/*
 * Defines an attached property, WaitForEvent, that stores a RoutedEvent on any DependencyObject
 * and defaults to null. The static Get and Set accessors read and write it through the property
 * system.
 */
using System.Windows;

namespace PointMap.Wpf
{
    public class TransitionHelper
    {
        public static readonly DependencyProperty WaitForEventProperty =
            DependencyProperty.RegisterAttached(
                "WaitForEvent",
                typeof(RoutedEvent),
                typeof(TransitionHelper),
                new FrameworkPropertyMetadata((RoutedEvent)null));

        public static RoutedEvent GetWaitForEvent(DependencyObject obj)
        {
            return (RoutedEvent)obj.GetValue(WaitForEventProperty);
        }

        public static void SetWaitForEvent(DependencyObject obj, RoutedEvent value)
        {
            obj.SetValue(WaitForEventProperty, value);
        }
    }
}
