/*
 * Walks up the visual tree from an element, the element itself included, and returns the first one
 * of type T, or null once the chain ends or reaches a parent that is not a UIElement.
 */
using System.Windows;
using System.Windows.Media;

namespace PointMap.Wpf.Extensions
{
    public static class WpfExtensions
    {
        public static T FindParent<T>(this UIElement element) where T : UIElement
        {
            var parent = element;

            while (parent != null)
            {
                var candidate = parent as T;
                if (candidate != null)
                {
                    return candidate;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }
    }
}
