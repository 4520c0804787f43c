/*
 * Shows a panel's children one at a time as a vertical ticker. Arrange parks every child
 * vertically centered but shifted down by the panel height through a TranslateTransform; a
 * DispatcherTimer then calls Animate once per ItemDisplayDuration, and each call takes the next
 * child in turn, moves its transform up into view, holds it, and moves it out above. The timer
 * runs between Loaded and Unloaded, and a change to any of the three timing properties restarts it
 * with a recomputed interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Threading;

namespace PointMap.Wpf
{
    public class TickerPanel : Panel
    {
        #region Fields

        #region Private Fields

        /// <summary>
        /// Index of the child to animate next; Animate wraps it to 0 once it passes the last child,
        /// including after children are removed.
        /// </summary>
        private int _counter = 0;

        #endregion

        #endregion

        #region Properties

        #region Dependency Properties

        public static readonly DependencyProperty DisplayDurationProperty =
            DependencyProperty.Register("DisplayDuration",
            typeof(TimeSpan), typeof(TickerPanel),
            new UIPropertyMetadata(TimeSpan.FromSeconds(2.0), AnimationPropertyChanged));

        public static readonly DependencyProperty TransitionDurationProperty =
            DependencyProperty.Register("TransitionDuration",
            typeof(TimeSpan), typeof(TickerPanel),
            new UIPropertyMetadata(TimeSpan.FromMilliseconds(800.0), AnimationPropertyChanged));

        /// <summary>
        /// Subtracted from the timer interval, so a positive value starts the next child while the
        /// previous one is still moving out.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset",
            typeof(TimeSpan), typeof(TickerPanel),
            new UIPropertyMetadata(TimeSpan.Zero, AnimationPropertyChanged));

        public TimeSpan DisplayDuration
        {
            get { return (TimeSpan)GetValue(DisplayDurationProperty); }
            set { SetValue(DisplayDurationProperty, value); }
        }

        public TimeSpan TransitionDuration
        {
            get { return (TimeSpan)GetValue(TransitionDurationProperty); }
            set { SetValue(TransitionDurationProperty, value); }
        }

        public TimeSpan Offset
        {
            get { return (TimeSpan)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        #endregion

        #region Internal Properties

        internal TimeSpan ItemDisplayDuration
        {
            get
            {
                // Interval between two starts: one full enter, hold and exit less Offset. Defaults
                // give 800 ms + 800 ms + 2 s - 0 = 3.6 s, so children follow back to back; Offset
                // 800 ms gives 2.8 s, so one child enters while the last leaves.
                return TransitionDuration + TransitionDuration + DisplayDuration - Offset;
            }
        }

        #endregion

        #region Animation

        public enum TickerAnimation {
            Elastic,
            Slide,
            Ease
        }

        /// <summary>
        /// Plain CLR property: a change does not touch the timer and only affects the next Animate
        /// call.
        /// </summary>
        public TickerAnimation Animation {
            get { return _animation; }
            set { _animation = value; }
        }

        private TickerAnimation _animation = TickerAnimation.Ease;

        #endregion

        #endregion


        #region Constructor

        private System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();

        public TickerPanel()
        {
            this._timer.Interval = ItemDisplayDuration;
            this._timer.Tick += (d, e) => { Animate(); };
            // Animate runs once on Loaded so the first child appears without waiting a full
            // interval.
            this.Loaded += (d, e) => { Animate(); this._timer.IsEnabled = true; };
            this.Unloaded += (d, e) => { this._timer.IsEnabled = false; };
        }

        #endregion

        #region Public Methods

        private static void AnimationPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var panel = sender as TickerPanel;

            if (panel != null)
            {
                var timer = panel._timer;
                // Disabling and re-enabling restarts the timer, so the new interval counts from
                // the change.
                timer.IsEnabled = false;
                timer.Interval = panel.ItemDisplayDuration;
                timer.IsEnabled = true;
            }
        }

        #endregion

        #region Protected Panel Layout

        protected override Size MeasureOverride(Size availableSize)
        {
            Size desired = new Size();

            foreach (UIElement element in this.Children)
            {
                element.Measure(availableSize);

                desired.Width = Math.Max(desired.Width, element.DesiredSize.Width);
                desired.Height = Math.Max(desired.Height, element.DesiredSize.Height);
            }

            return desired;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double panelHeight = finalSize.Height;

            foreach (UIElement element in this.Children)
            {
                var position = new Point(0, finalSize.Height / 2 - element.DesiredSize.Height / 2);
                element.Arrange(new Rect(position, element.DesiredSize));

                // Each arrange pass installs a new transform at full panel height; a child
                // animating at that moment jumps back below because its animation ran on the
                // replaced transform.
                var transform = new TranslateTransform(0, finalSize.Height);
                element.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                element.RenderTransform = transform;
            }

            return finalSize;
        }

        #endregion

        #region Private Methods

        private void Animate()
        {
            // Exit early if there are no items to animate
            if (this.Children.Count == 0) { return; }

            // Restart the _counter if we're at the last element
            if (_counter > this.Children.Count - 1) { _counter = 0; }

            // Select element pointed to by _counter...
            var currentElement = this.Children[_counter] as FrameworkElement;

            // ...and adjust the count ready for the next animation
            _counter++;

            // Relies on ArrangeOverride having set a TranslateTransform; before the first arrange
            // the cast yields null.
            var verticalTransform = currentElement.RenderTransform as TranslateTransform;

            var keyTimes = new List<KeyTime>();
            keyTimes.Add(KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)));
            keyTimes.Add(KeyTime.FromTimeSpan(TransitionDuration));
            keyTimes.Add(KeyTime.FromTimeSpan(TransitionDuration + DisplayDuration));
            keyTimes.Add(KeyTime.FromTimeSpan(TransitionDuration + DisplayDuration + TransitionDuration));

            // Positive Y moves down, so each child enters from ActualHeight below its resting
            // place and leaves to the same distance above it.
            var height = ActualHeight;
            var top = ActualHeight;
            var bottom = ActualHeight * -1;

            var animation = new DoubleAnimationUsingKeyFrames();
            // Stop drops the animated value when the timeline ends, returning the transform to the
            // arrange offset below the panel until the child's next turn.
            animation.FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop;

            switch (Animation)
            {

                case TickerAnimation.Elastic:
                    // Configure ease functions
                    var outEase = new BackEase {EasingMode = EasingMode.EaseOut, Amplitude = 0.3};
                    var inEase = new BackEase {EasingMode = EasingMode.EaseIn, Amplitude = 0.3};

                    // BackEase with amplitude 0.3 overshoots slightly past rest on the way in and
                    // pulls back before leaving; the easing on a key frame shapes the segment
                    // ending at that frame.
                    animation.KeyFrames.Add(new EasingDoubleKeyFrame(top, keyTimes[0]));
                    animation.KeyFrames.Add(new EasingDoubleKeyFrame(0, keyTimes[1], outEase));
                    animation.KeyFrames.Add(new EasingDoubleKeyFrame(0, keyTimes[2]));
                    animation.KeyFrames.Add(new EasingDoubleKeyFrame(bottom, keyTimes[3], inEase));
                    break;

                case TickerAnimation.Slide:
                    animation.KeyFrames.Add(new EasingDoubleKeyFrame(top, keyTimes[0]));
                    animation.KeyFrames.Add(new EasingDoubleKeyFrame(0, keyTimes[1]));
                    animation.KeyFrames.Add(new EasingDoubleKeyFrame(0, keyTimes[2]));
                    animation.KeyFrames.Add(new EasingDoubleKeyFrame(bottom, keyTimes[3]));
                    break;

                case TickerAnimation.Ease:
                    // Configure ease functions
                    var e_outEase = new CubicEase { EasingMode = EasingMode.EaseOut };
                    var e_inEase = new CubicEase { EasingMode = EasingMode.EaseIn };

                    animation.KeyFrames.Add(new EasingDoubleKeyFrame(top, keyTimes[0]));
                    animation.KeyFrames.Add(new EasingDoubleKeyFrame(0, keyTimes[1], e_outEase));
                    animation.KeyFrames.Add(new EasingDoubleKeyFrame(0, keyTimes[2]));
                    animation.KeyFrames.Add(new EasingDoubleKeyFrame(bottom, keyTimes[3], e_inEase));
                    break;
            
            }

            // BeginAnimation replaces any animation already running on this transform's Y, so with
            // a single child the same element restarts each tick.
            verticalTransform.BeginAnimation(TranslateTransform.YProperty, animation);
        }

        #endregion
    }
}
