/*
 * Runs a vertical ticker over a collection of UI elements that is supplied directly, without item
 * containers. Each element's Canvas.Top is animated from the canvas height up to the vertical
 * center, held there, and then moved past the top edge. When one element's storyboard completes,
 * the next index is animated, wrapping after the last element. The cycle starts once, the first
 * time the control is loaded, and Start, Stop, Pause, Resume, Next and Previous drive it through
 * the current storyboard.
 */
namespace PointMap.Wpf.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// The template must supply a Canvas under this name; the heights used by the animation are
    /// read from it.
    /// </summary>
    [TemplatePart(Name = ItemsCanvas, Type = typeof(Canvas))]
    public class Ticker2 : Control
    {
        /// <summary>
        /// The elements themselves are animated, with no container generation. The collection must
        /// be set before the template is applied, because OnApplyTemplate subscribes to its
        /// changes.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ObservableCollection<UIElement>), typeof(Ticker2));
        public ObservableCollection<UIElement> Items
        {
            get { return (ObservableCollection<UIElement>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }


        private const string ItemsCanvas = "PART_ItemsCanvas";

        /// <summary>
        /// Storyboard for the element currently on screen; Animate creates a new one for every
        /// element, so the API methods need Animate to have run first.
        /// </summary>
        private Storyboard _sb;
        private Canvas _canvas;
        /// <summary>
        /// Index into Items of the element being shown; it wraps to 0 after the last one.
        /// </summary>
        private int _counter;
        /// <summary>
        /// Keeps Loaded from restarting the cycle once it has begun.
        /// </summary>
        private bool _isStarted;

        /// <summary>
        /// How long an element rests at the vertical center.
        /// </summary>
        public static readonly DependencyProperty DisplayDurationProperty = DependencyProperty.Register("DisplayDuration", typeof(TimeSpan), typeof(Ticker2), new UIPropertyMetadata(TimeSpan.FromSeconds(1)));
        public TimeSpan DisplayDuration
        {
            get { return (TimeSpan)GetValue(DisplayDurationProperty); }
            set { SetValue(DisplayDurationProperty, value); }
        }

        /// <summary>
        /// Used for both entry and exit; one element takes 2 × TransitionDuration +
        /// DisplayDuration, which is 3 seconds with the defaults.
        /// </summary>
        public static readonly DependencyProperty TransitionDurationProperty = DependencyProperty.Register("TransitionDuration", typeof(TimeSpan), typeof(Ticker2), new UIPropertyMetadata(TimeSpan.FromSeconds(1)));
        public TimeSpan TransitionDuration
        {
            get { return (TimeSpan)GetValue(TransitionDurationProperty); }
            set { SetValue(TransitionDurationProperty, value); }
        }

        public static readonly DependencyProperty ContentAlignmentProperty = DependencyProperty.Register("ContentAlignment", typeof(HorizontalAlignment), typeof(Ticker2), new UIPropertyMetadata(HorizontalAlignment.Left));
        public HorizontalAlignment ContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(ContentAlignmentProperty); }
            set { SetValue(ContentAlignmentProperty, value); }
        }

        public enum TickerAnimation { Elastic, Slide, Ease }
        public static readonly DependencyProperty AnimationProperty = DependencyProperty.Register("Animation", typeof(TickerAnimation), typeof(Ticker2), new UIPropertyMetadata(TickerAnimation.Slide));
        public TickerAnimation Animation
        {
            get { return (TickerAnimation)GetValue(AnimationProperty); }
            set { SetValue(AnimationProperty, value); }
        }

        static Ticker2()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Ticker2), new FrameworkPropertyMetadata(typeof(Ticker2)));
        }

        // Handle template and setup
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The direct cast throws if the part exists but is not a Canvas; a missing part gives
            // null, and then the cycle never starts from Loaded.
            _canvas = (Canvas)Template.FindName(ItemsCanvas, this);
            if (_canvas != null)
                Loaded += OnLoaded;

            Items.CollectionChanged += Items_CollectionChanged;
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Starts the loop only on the first load, so a repeated Loaded event does not reset
            // the index.
            if (!_isStarted)
            {
                _isStarted = true;
                Start();
            }
        }

        #region API

        /// <summary>
        /// Restarts the loop from the first element.
        /// </summary>
        public void Start()
        {
            _counter = 0;
            Animate(_counter);
        }
        public void Stop()
        {
            _sb.Stop();
        }
        public void Pause()
        {
            _sb.Pause();
        }
        public void Resume()
        {
            _sb.Resume();
        }

        /// <summary>
        /// Stops the current storyboard so it cannot complete and advance as well, then reuses the
        /// completion handler to step forward with wraparound.
        /// </summary>
        public void Next()
        {
            Stop();
            AnimationCompleted(null, null);
        }
        /// <summary>
        /// Steps back one element. From index 0, or from an index beyond Items.Count, it jumps to
        /// the last element: with 4 elements, 0 becomes 3.
        /// </summary>
        public void Previous()
        {
            Stop();

            if (_counter <= 0 || _counter > Items.Count)
            {
                _counter = Items.Count - 1;
            }
            else
            {
                _counter--;
            }

            Animate(_counter);
        }

        #endregion

        private void Animate(int index)
        {
            // With no elements it returns without creating a storyboard, and _isStarted stays
            // true.
            if (Items.Count == 0) return;

            // Both variables refer to the same element: its height sets the positions, and it is
            // also the animation target.
            var item = (FrameworkElement)(Items[index]);
            var container = (FrameworkElement)Items[index];
            // A 120-high canvas with a 30-high element gives a start of 120, a center of (120 −
            // 30) / 2 = 45 and an end of −30.
            var top = _canvas.ActualHeight;
            var center = (_canvas.ActualHeight - item.ActualHeight) / 2;
            var bottom = item.ActualHeight * -1;
            // The key times are 0, T, T + D and 2T + D, one for each keyframe added below.
            var times = new List<KeyTime>();
            times.Add(KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)));
            times.Add(KeyTime.FromTimeSpan(TransitionDuration));
            times.Add(KeyTime.FromTimeSpan(TransitionDuration + DisplayDuration));
            times.Add(KeyTime.FromTimeSpan(TransitionDuration + DisplayDuration + TransitionDuration));

            var da = new DoubleAnimationUsingKeyFrames();

            switch (Animation)
            {
                // BackEase with amplitude 0.3 overshoots the center slightly when arriving and
                // backs up slightly before leaving.
                case TickerAnimation.Elastic:
                    var easeOut = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 };
                    var easeIn = new BackEase { EasingMode = EasingMode.EaseIn, Amplitude = 0.3 };
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(top, times[0]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(center, times[1], easeOut));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(center, times[2]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(bottom, times[3], easeIn));
                    break;

                // These keyframes have no easing function, so the movement is linear.
                case TickerAnimation.Slide:
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(top, times[0]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(center, times[1]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(center, times[2]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(bottom, times[3]));
                    break;

                // CubicEase decelerates into the center and accelerates out.
                case TickerAnimation.Ease:
                    var easeOut2 = new CubicEase { EasingMode = EasingMode.EaseOut };
                    var easeIn2 = new CubicEase { EasingMode = EasingMode.EaseIn };
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(top, times[0]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(center, times[1], easeOut2));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(center, times[2]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(bottom, times[3], easeIn2));
                    break;
            }

            // The attached Canvas.Top is animated, so the movement only shows when the element
            // sits in a Canvas.
            Storyboard.SetTargetProperty(da, new PropertyPath(Canvas.TopProperty));
            Storyboard.SetTarget(da, container);

            _sb = new Storyboard();
            _sb.Children.Add(da);
            // The Completed handler animates the next element, which chains the storyboards into a
            // loop.
            _sb.Completed += AnimationCompleted;

            _sb.Begin();
        }

        private void AnimationCompleted(object sender, EventArgs e)
        {
            // The last index wraps to 0; any other index moves up by one.
            if (_counter >= Items.Count - 1)
            {
                _counter = 0;
            }
            else
            {
                _counter++;
            }

            Animate(_counter);
        }

    }
}
