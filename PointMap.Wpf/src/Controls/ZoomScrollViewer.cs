/*
 * A ScrollViewer that zooms its content by putting a ScaleTransform into the content's
 * LayoutTransform. The ContentScale dependency property drives that transform and is coerced into
 * [MinContentScale, MaxContentScale]. The scale changes through Ctrl+mouse wheel or the zoom
 * commands (steps of 0.1), or through presets for actual size, fit all and fit width. On Loaded
 * the DefaultZoom preset is applied, and FitAll can be applied again whenever the content is
 * resized. ContentViewportWidth/Height give the viewport size in unscaled content units; they are
 * recomputed when the viewport or the scale changes, and the fit presets depend on them. Setup
 * runs in order: OnApplyTemplate or OnContentChanged attaches the transform, then Loaded
 * subscribes to content resizes and applies the default zoom.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PointMap.Wpf.Controls
{
    public class ZoomScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Holds the Content only when it is a FrameworkElement and null otherwise; only that
        /// element is scaled or fitted.
        /// </summary>
        private FrameworkElement content;
        private ScaleTransform _scaleTransform;

        #region Zoom commands
        /// <summary>
        /// Each read of the property creates a new RelayCommand. Zoom-in stays enabled until
        /// ContentScale equals the maximum exactly, which happens because coercion clamps it, e.g.
        /// 4.95 + 0.1 is coerced to 5.0.
        /// </summary>
        public RelayCommand ZoomInCommand => new RelayCommand(param => ZoomInCommandExecute(), param => ZoomInCommandCanExecute);

        private void ZoomInCommandExecute()
        {
            this.ZoomIn();
        }

        private bool ZoomInCommandCanExecute
        {
            get { return this.ContentScale != this.MaxContentScale; }
        }

        public RelayCommand ZoomOutCommand => new RelayCommand(param => ZoomOutCommandExecute(), param => ZoomOutCommandCanExecute);

        private void ZoomOutCommandExecute()
        {
            this.ZoomOut();
        }

        private bool ZoomOutCommandCanExecute
        {
            // Likewise turns false once coercion has pinned the scale to the minimum.
            get { return this.ContentScale != this.MinContentScale; }
        }

        public RelayCommand ZoomToNormalCommand => new RelayCommand(param => ZoomToNormalCommandExecute(), param => ZoomToNormalCommandCanExecute);

        private void ZoomToNormalCommandExecute()
        {
            this.Zoom(ZoomPreset.None);
        }

        private bool ZoomToNormalCommandCanExecute
        {
            get { return true; }
        }

        public RelayCommand ZoomFitAllCommand => new RelayCommand(param => ZoomFitAllCommandExecute(), param => ZoomFitAllCommandCanExecute);

        private void ZoomFitAllCommandExecute()
        {
            this.Zoom(ZoomPreset.FitAll);
        }

        private bool ZoomFitAllCommandCanExecute
        {
            get { return true; }
        }

        public RelayCommand ZoomFitWidthCommand => new RelayCommand(param => ZoomFitWidthCommandExecute(), param => ZoomFitWidthCommandCanExecute);

        private void ZoomFitWidthCommandExecute()
        {
            this.Zoom(ZoomPreset.FitWidth);
        }

        private bool ZoomFitWidthCommandCanExecute
        {
            get { return true; }
        }
        #endregion

        #region Properties

        #region ContentScale

        #region Dependency Properties
        /// <summary>
        /// Defaults to 1.0. The coerce callback clamps every value into the min/max range before
        /// the change callback updates the transform.
        /// </summary>
        public static readonly DependencyProperty ContentScaleProperty = DependencyProperty.Register(
            nameof(ContentScale), typeof(double), typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(1.0, ContentScale_PropertyChanged, ContentScale_Coerce));

        /// <summary>
        /// When either bound changes, the current ContentScale is clamped again into the new range.
        /// </summary>
        public static readonly DependencyProperty MinContentScaleProperty = DependencyProperty.Register(
            nameof(MinContentScale), typeof(double), typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(0.1, MinOrMaxContentScale_PropertyChanged));

        public static readonly DependencyProperty MaxContentScaleProperty = DependencyProperty.Register(
            nameof(MaxContentScale), typeof(double), typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(5.0, MinOrMaxContentScale_PropertyChanged));
        #endregion

        public double ContentScale
        {
            get { return (double)this.GetValue(ContentScaleProperty); }
            set { this.SetValue(ContentScaleProperty, value); }
        }

        public event EventHandler ContentScaleChanged;

        public double MinContentScale
        {
            get { return (double)GetValue(MinContentScaleProperty); }
            set { SetValue(MinContentScaleProperty, value); }
        }

        public double MaxContentScale
        {
            get { return (double)GetValue(MaxContentScaleProperty); }
            set { SetValue(MaxContentScaleProperty, value); }
        }
        #endregion

        #region ContentZoomFocus

        #region Dependency Properties
        public static readonly DependencyProperty ContentZoomFocusXProperty = DependencyProperty.Register(
            nameof(ContentZoomFocusX), typeof(double), typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty ContentZoomFocusYProperty = DependencyProperty.Register(
            nameof(ContentZoomFocusY), typeof(double), typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(0.0));
        #endregion

        public double ContentZoomFocusX
        {
            get { return (double)this.GetValue(ContentZoomFocusXProperty); }
            set { this.SetValue(ContentZoomFocusXProperty, value); }
        }

        public double ContentZoomFocusY
        {
            get { return (double)this.GetValue(ContentZoomFocusYProperty); }
            set { this.SetValue(ContentZoomFocusYProperty, value); }
        }
        #endregion

        #region ViewportZoomFocus

        #region Dependency Properties
        public static readonly DependencyProperty ViewportZoomFocusXProperty = DependencyProperty.Register(
            nameof(ViewportZoomFocusX), typeof(double), typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty ViewportZoomFocusYProperty = DependencyProperty.Register(
            nameof(ViewportZoomFocusY), typeof(double), typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(0.0));
        #endregion

        public double ViewportZoomFocusX
        {
            get { return (double)this.GetValue(ViewportZoomFocusXProperty); }
            set { this.SetValue(ViewportZoomFocusXProperty, value); }
        }

        public double ViewportZoomFocusY
        {
            get { return (double)this.GetValue(ViewportZoomFocusYProperty); }
            set { this.SetValue(ViewportZoomFocusYProperty, value); }
        }
        #endregion

        #region ViewportContents

        #region Dependency Proeprties
        /// <summary>
        /// Viewport size divided by ContentScale, i.e. how many content units are visible, e.g. an
        /// 800-wide viewport at scale 2 gives 400.
        /// </summary>
        public static readonly DependencyProperty ContentViewportWidthProperty = DependencyProperty.Register(
            nameof(ContentViewportWidth), typeof(double), typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(0.0));

        public static readonly DependencyProperty ContentViewportHeightProperty = DependencyProperty.Register(
            nameof(ContentViewportHeight), typeof(double), typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(0.0));
        #endregion

        public double ContentViewportWidth
        {
            get { return (double)this.GetValue(ContentViewportWidthProperty); }
            set { this.SetValue(ContentViewportWidthProperty, value); }
        }

        public double ContentViewportHeight
        {
            get { return (double)this.GetValue(ContentViewportHeightProperty); }
            set { this.SetValue(ContentViewportHeightProperty, value); }
        }
        #endregion

        #region DefaultZoom

        #region Dependency Properties
        /// <summary>
        /// Applied once each time the control loads, provided the content is a FrameworkElement.
        /// </summary>
        public static readonly DependencyProperty DefaultZoomProperty = DependencyProperty.Register(
            nameof(DefaultZoom), typeof(ZoomPreset), typeof(ZoomScrollViewer), new UIPropertyMetadata(ZoomPreset.FitAll));
        #endregion
        public enum ZoomPreset
        {
            None,
            FitAll,
            FitWidth
        }

        public ZoomPreset DefaultZoom
        {
            get { return (ZoomPreset)GetValue(DefaultZoomProperty); }
            set { SetValue(DefaultZoomProperty, value); }
        }
        #endregion

        #region FitToPageOnResize

        #region Dependency Properties
        /// <summary>
        /// When true, every content SizeChanged applies FitAll again.
        /// </summary>
        public static readonly DependencyProperty FitToPageOnResizeProperty = DependencyProperty.Register(
            nameof(FitToPageOnResize), typeof(bool), typeof(ZoomScrollViewer), new UIPropertyMetadata(false));
        #endregion

        public bool FitToPageOnResize
        {
            get { return (bool)GetValue(FitToPageOnResizeProperty); }
            set { SetValue(FitToPageOnResizeProperty, value); }
        }
        #endregion
        #endregion

        /// <summary>
        /// Zooms the content so the given Rect fits inside the viewport.
        /// </summary>
        /// <param name="contentRect">The Rect of content that should now be inside the viewport.</param>
        private void ZoomTo(Rect contentRect)
        {
            // Multiplying the visible content units per rect unit by the current scale gives the
            // scale at which the rect fills the viewport. Example: at scale 1 with an 800x600
            // viewport and a 1600x900 rect, the ratios are 0.5 and 0.667; the smaller one wins, so
            // the new scale is 0.5 and the whole rect fits. A zero width or height gives an
            // infinite ratio, so the other axis decides.
            var displayContentWidthRatio = this.ContentViewportWidth / contentRect.Width;
            var displayContentHeightRatio = this.ContentViewportHeight / contentRect.Height;
            var newContentScale = this.ContentScale * Math.Min(displayContentWidthRatio, displayContentHeightRatio);
            ZoomPointToViewportCenter(newContentScale, new Point(contentRect.X + (contentRect.Width / 2),
            contentRect.Y + (contentRect.Height / 2)));
        }

        private void Zoom(ZoomPreset zoom)
        {
            switch (zoom)
            {
                case ZoomPreset.None:
                    // Resets to actual size; the following call only passes 1.0 through the same
                    // clamp.
                    this.ContentScale = 1.0;
                    this.ZoomPointToViewportCenter(this.ContentScale, new Point(0, 0));
                    break;
                case ZoomPreset.FitAll:
                    if (this.content == null) break;
                    this.ZoomTo(new Rect(0, 0, this.content.ActualWidth, this.content.ActualHeight));
                    break;
                case ZoomPreset.FitWidth:
                    if (this.content == null) break;
                    // A height of 1 makes the height ratio very large, so the width ratio nearly
                    // always decides, e.g. min(0.5, 600) = 0.5.
                    this.ZoomTo(new Rect(0, 0, this.content.ActualWidth, 1.0));
                    break;
            }
        }

        static ZoomScrollViewer()
        {
            // Uses the default style keyed to this type rather than ScrollViewer's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomScrollViewer), new FrameworkPropertyMetadata(typeof(ZoomScrollViewer)));
        }
        public ZoomScrollViewer()
        {
            // Runs after OnApplyTemplate, so content is already set when it is a FrameworkElement.
            this.Loaded += (s, e) =>
            {
                if (this.content != null)
                {
                    // Subscribed only once the control is loaded; OnContentChanged subscribes
                    // directly only if the control is already loaded.
                    this.content.SizeChanged += this.OnContentSizeChanged;
                }
                // Refreshed before zooming, because ZoomTo divides the ContentViewport values,
                // which are still stale at this point.
                this.UpdateContentViewportSize();
                if (this.content != null)
                {
                    this.Zoom(this.DefaultZoom);
                }
            };
        }

        private void OnContentSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.FitToPageOnResize)
            {
                this.Zoom(ZoomPreset.FitAll);
            }
        }

        #region Internal
        private void ZoomPointToViewportCenter(double newContentScale, Point contentZoomFocus)
        {
            // Clamps into [MinContentScale, MaxContentScale] and assigns the result, which sends
            // it through coercion and the change callback.
            newContentScale = Math.Min(Math.Max(newContentScale, this.MinContentScale), this.MaxContentScale);
            ContentScale = newContentScale;
        }

        private static void ContentScale_PropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // Copies the new scale into the transform so that layout rescales the content,
            // recomputes the visible content size, then raises ContentScaleChanged.
            var zoomScrollViewer = (ZoomScrollViewer)o;
            if (zoomScrollViewer._scaleTransform != null)
            {
                zoomScrollViewer._scaleTransform.ScaleX = zoomScrollViewer.ContentScale;
                zoomScrollViewer._scaleTransform.ScaleY = zoomScrollViewer.ContentScale;
            }
            zoomScrollViewer.UpdateContentViewportSize();
            if (zoomScrollViewer.ContentScaleChanged != null)
            {
                zoomScrollViewer.ContentScaleChanged(zoomScrollViewer, EventArgs.Empty);
            }
        }

        private static object ContentScale_Coerce(DependencyObject d, object baseValue)
        {
            var zoomScrollViewer = (ZoomScrollViewer)d;
            // Example: 5.3 with a maximum of 5 returns 5.0; 0.05 with a minimum of 0.1 returns
            // 0.1.
            return Math.Min(Math.Max((double)baseValue, zoomScrollViewer.MinContentScale), zoomScrollViewer.MaxContentScale);
        }

        private static void MinOrMaxContentScale_PropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var zoomScrollViewer = (ZoomScrollViewer)o;
            zoomScrollViewer.ContentScale = Math.Min(Math.Max(zoomScrollViewer.ContentScale, zoomScrollViewer.MinContentScale),
                zoomScrollViewer.MaxContentScale);
        }

        private void UpdateContentViewportSize()
        {
            // Before the first layout ViewportWidth is 0, which gives 0 here.
            this.ContentViewportWidth = this.ViewportWidth / this.ContentScale;
            this.ContentViewportHeight = this.ViewportHeight / this.ContentScale;
        }

        protected override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            base.OnScrollChanged(e);
            // Runs only when the viewport's size changes, not when scrolling merely changes the
            // offsets.
            if (e.ViewportWidthChange != 0 || e.ViewportHeightChange != 0)
            {
                this.UpdateContentViewportSize();
            }
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (this.content != null)
            {
                // Detaches from the previous content so that a replaced element no longer triggers
                // FitAll.
                this.content.SizeChanged -= this.OnContentSizeChanged;
            }
            this.content = newContent as FrameworkElement;
            if (this.content != null)
            {
                // Each new content gets its own transform, starting at the current scale.
                this._scaleTransform = new ScaleTransform(this.ContentScale, this.ContentScale);
                this.content.LayoutTransform = this._scaleTransform;
                if (this.IsLoaded)
                {
                    this.content.SizeChanged += this.OnContentSizeChanged;
                }
            }
        }

        /// <summary>
        /// Attaches the scale transform to the content.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Only a FrameworkElement is scaled; the presets leave other content as it is.
            this.content = this.Content as FrameworkElement;

            // A transform is built here as well, replacing any transform OnContentChanged set on
            // the same element, at the same current scale.
            if (this.content != null)
            {
                this._scaleTransform = new ScaleTransform(this.ContentScale, this.ContentScale);
                this.content.LayoutTransform = this._scaleTransform;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Requires Control with no other modifier, because the flags are compared for
            // equality. The event is marked handled so the base class does not also scroll.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                e.Handled = true;
                if (e.Delta > 0)
                {
                    ZoomIn();
                }
                else if (e.Delta < 0)
                {
                    ZoomOut();
                }
            }
            else
            {
                base.OnMouseWheel(e);
            }
        }

        private void ZoomIn()
        {
            // Adds a fixed 0.1; coercion keeps the result within the bounds, e.g. 1.0 becomes 1.1.
            this.ContentScale += 0.1;
        }

        private void ZoomOut()
        {
            this.ContentScale -= 0.1;
        }
        #endregion

        #region Additional workaround for manually managing offset
        private const bool enableContentOffsetUpdateFromScale = false;

        /// <summary>
        /// This property is not used but is required to provide an interface similar to ScrollViewer.
        /// </summary>
        private bool canVerticallyScroll;

        public bool CanVerticallyScroll
        {
            get
            {
                return this.canVerticallyScroll;
            }
            set
            {
                this.canVerticallyScroll = value;
            }
        }

        private bool canHorizontallyScroll;

        public bool CanHorizontallyScroll
        {
            get
            {
                return this.canHorizontallyScroll;
            }
            set
            {
                this.canHorizontallyScroll = value;
            }
        }

        /// <summary>
        /// Returns the given rectangle unchanged; the content is not scrolled.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            if (this.content.IsAncestorOf(visual))
            {
                visual.TransformToAncestor(this.content).TransformBounds(rectangle);
            }

            return rectangle;
        }
        #endregion
    }
}
