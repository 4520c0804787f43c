/*
 * Attached boolean property that, when set to true on a text box, selects all of its text whenever
 * the box gains focus. The property-changed callback hooks or unhooks the focus handlers, and the
 * handler defers the selection through the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace PointMap.Wpf.Behaviors
{
    public static class SelectAllOnFocusBehavior
    {
        public static readonly DependencyProperty SelectAllOnFocusProperty =
            DependencyProperty.RegisterAttached(
                "SelectAllOnFocus",
                typeof(bool),
                typeof(SelectAllOnFocusBehavior),
                new UIPropertyMetadata(false, OnSelectAllOnFocusPropertyChanged));

        public static bool GetSelectAllOnFocus(TextBoxBase textBox)
        {
            return (bool)textBox.GetValue(SelectAllOnFocusProperty);
        }

        public static void SetSelectAllOnFocus(TextBoxBase textBox, bool value)
        {
            textBox.SetValue(SelectAllOnFocusProperty, value);
        }

        private static void OnSelectAllOnFocusPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Setting the property on any element that is not a TextBoxBase has no effect.
            if (sender is TextBoxBase textBox)
            {
                if ((bool)args.NewValue)
                {
                    // Both keyboard focus and logical focus are handled; when both fire, SelectAll
                    // is simply queued twice, which gives the same result.
                    textBox.PreviewGotKeyboardFocus += OnTextBoxGotFocus;
                    textBox.GotFocus += OnTextBoxGotFocus;
                }
                else
                {
                    textBox.PreviewGotKeyboardFocus -= OnTextBoxGotFocus;
                    textBox.GotFocus -= OnTextBoxGotFocus;
                }
            }
        }

        private static void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBoxBase)sender;
            // Queued at ContextIdle so the selection runs after pending work of higher priority,
            // including the rest of the focus change, instead of running in the middle of it.
            textBox.Dispatcher.BeginInvoke(
                new Action(textBox.SelectAll),
                DispatcherPriority.ContextIdle);
        }
    }
}
