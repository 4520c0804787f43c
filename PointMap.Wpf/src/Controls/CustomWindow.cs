/*
 * CustomWindow is a Window whose own template provides the title bar and caption buttons. After
 * the template is applied, the code finds each named part and wires it to minimize, maximize,
 * restore or close the window. It also lets the title bar drag the window and toggle maximized on
 * double click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using Point = System.Windows.Point;

namespace PointMap.Wpf.Controls
{
    /// <summary>
    /// Each part is optional; a missing or mistyped part is skipped and simply gets no behavior.
    /// </summary>
    [TemplatePart(Name = MinimizeButtonName, Type = typeof(Button))]
    [TemplatePart(Name = MaximizeButtonName, Type = typeof(Button))]
    [TemplatePart(Name = RestoreButtonName, Type = typeof(Button))]
    [TemplatePart(Name = CloseButtonName, Type = typeof(Button))]
    [TemplatePart(Name = TitleBarName, Type = typeof(ContentControl))]
    public class CustomWindow : Window
    {
        static CustomWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomWindow),
                new FrameworkPropertyMetadata(typeof(CustomWindow)));
        }

        private const string MinimizeButtonName = "PART_MinimizeButton";
        private const string MaximizeButtonName = "PART_MaximizeButton";
        private const string RestoreButtonName = "PART_RestoreButton";
        private const string CloseButtonName = "PART_CloseButton";
        private const string TitleBarName = "PART_TitleBar";

        private Button _minimizeButton;
        private Button _maximizeButton;
        private Button _restoreButton;
        private Button _closeButton;
        private ContentControl _titleBarControl;

        // This method is called by the system after the main window template has been instantiated
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName searches the applied template, so these lookups only work after
            // base.OnApplyTemplate has built it.
            _minimizeButton = Template.FindName(MinimizeButtonName, this) as Button;
            if (_minimizeButton is not null) _minimizeButton.Click += OnMinimizeButtonClick;

            _maximizeButton = Template.FindName(MaximizeButtonName, this) as Button;
            if (_maximizeButton is not null) _maximizeButton.Click += OnMaximizeButtonClick;

            _restoreButton = Template.FindName(RestoreButtonName, this) as Button;
            if (_restoreButton is not null) _restoreButton.Click += OnRestoreButtonClick;

            _closeButton = Template.FindName(CloseButtonName, this) as Button;
            if (_closeButton is not null) _closeButton.Click += OnCloseButtonClick;

            _titleBarControl = Template.FindName(TitleBarName, this) as ContentControl;
            if (_titleBarControl is not null)
            {
                // Preview (tunneling) events reach this handler before any element inside the
                // title bar, so a drag can start even when a child element is clicked.
                _titleBarControl.PreviewMouseLeftButtonDown += OnTitleBarMouseLeftButtonDown;
                _titleBarControl.PreviewMouseDoubleClick += OnTitleBarMouseDoubleClick;
            }
        }

        /// <summary>
        /// DragMove moves the window with the mouse while the left button stays pressed.
        /// </summary>
        private void OnTitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        private void OnTitleBarMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double click flips between the maximized and normal states; a minimized window
            // becomes maximized.
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
            else
                WindowState = WindowState.Maximized;
        }

        private void OnMaximizeButtonClick(object sender, RoutedEventArgs e) => WindowState = WindowState.Maximized;

        private void OnMinimizeButtonClick(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

        private void OnRestoreButtonClick(object sender, RoutedEventArgs e) => WindowState = WindowState.Normal;

        private void OnCloseButtonClick(object sender, RoutedEventArgs e) => Close();
    }
}
