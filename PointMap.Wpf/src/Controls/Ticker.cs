/*
 * Runs a vertical ticker over the items of an ItemsControl, showing one generated container at a
 * time on the template's canvas. Each container is parked just below the canvas and then animated
 * through Canvas.Top: it slides up to the vertical center, rests there, and leaves past the top
 * edge. When one item's storyboard completes, the next index is animated, wrapping after the last
 * item, so the loop runs until it is stopped. The cycle starts on the first change to the items.
 * If a container has not yet been generated, the animation is deferred until the generator reports
 * that its containers are ready.
 */
namespace PointMap.Wpf.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// The template must supply a Canvas under this name; without it OnApplyTemplate attaches no
    /// handlers and nothing ever animates.
    /// </summary>
    [TemplatePart(Name = ItemsCanvas, Type = typeof(Canvas))]
    public class Ticker : ItemsControl
    {
        private const string ItemsCanvas = "PART_ItemsCanvas";

        /// <summary>
        /// Storyboard for the item currently on screen; Animate replaces it for every item, so
        /// Stop, Pause, Resume, Next and Previous act on the latest one and need Animate to have
        /// run first.
        /// </summary>
        private Storyboard _sb;
        private Canvas _canvas;
        /// <summary>
        /// Index into Items of the item being shown; it wraps back to 0 after the last item.
        /// </summary>
        private int _counter;
        /// <summary>
        /// Set on the first items change so the cycle starts only once; Animate clears it when
        /// Items is empty, so a later change can start the cycle again.
        /// </summary>
        private bool _isStarted;
        /// <summary>
        /// Set when Animate found no container for its index; the StatusChanged handler consumes it
        /// and retries with the same index.
        /// </summary>
        private bool _pendingAnimate;

        /// <summary>
        /// How long an item rests at the vertical center, between its entry and exit transitions.
        /// </summary>
        public static readonly DependencyProperty DisplayDurationProperty = DependencyProperty.Register("DisplayDuration", typeof(TimeSpan), typeof(Ticker), new UIPropertyMetadata(TimeSpan.FromSeconds(1)));
        public TimeSpan DisplayDuration
        {
            get { return (TimeSpan)GetValue(DisplayDurationProperty); }
            set { SetValue(DisplayDurationProperty, value); }
        }

        /// <summary>
        /// Used for both entry and exit, so one item takes 2 × TransitionDuration +
        /// DisplayDuration; with both defaults that is 3 seconds.
        /// </summary>
        public static readonly DependencyProperty TransitionDurationProperty = DependencyProperty.Register("TransitionDuration", typeof(TimeSpan), typeof(Ticker), new UIPropertyMetadata(TimeSpan.FromSeconds(1)));
        public TimeSpan TransitionDuration
        {
            get { return (TimeSpan)GetValue(TransitionDurationProperty); }
            set { SetValue(TransitionDurationProperty, value); }
        }

        /// <summary>
        /// Read by PositionElements; Center and Stretch both center the container horizontally.
        /// </summary>
        public static readonly DependencyProperty ContentAlignmentProperty = DependencyProperty.Register("ContentAlignment", typeof(HorizontalAlignment), typeof(Ticker), new UIPropertyMetadata(HorizontalAlignment.Left));
        public HorizontalAlignment ContentAlignment
        {
            get { return (HorizontalAlignment)GetValue(ContentAlignmentProperty); }
            set { SetValue(ContentAlignmentProperty, value); }
        }

        /// <summary>
        /// Selects the easing applied to the entry and exit movements in Animate.
        /// </summary>
        public enum TickerAnimation { Elastic, Slide, Ease }
        public static readonly DependencyProperty AnimationProperty = DependencyProperty.Register("Animation", typeof(TickerAnimation), typeof(Ticker), new UIPropertyMetadata(TickerAnimation.Slide));
        public TickerAnimation Animation
        {
            get { return (TickerAnimation)GetValue(AnimationProperty); }
            set { SetValue(AnimationProperty, value); }
        }

        static Ticker()
        {
            // Makes the control look up its default style by this type, which is where the
            // template containing the canvas comes from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Ticker), new FrameworkPropertyMetadata(typeof(Ticker)));
        }

        // Handle template and setup
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The 'as' cast turns a missing part, or one that is not a Canvas, into null, and then
            // no events are hooked.
            _canvas = Template.FindName(ItemsCanvas, this) as Canvas;
            if (_canvas != null)
            {
                Loaded += OnLoaded;
                ItemContainerGenerator.ItemsChanged += ItemContainerGeneratorItemsChanged;
                ItemContainerGenerator.StatusChanged += ItemContainerGeneratorStatusChanged;
            }
        }

        private void ItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            // Positioning and animation read ActualWidth and ActualHeight, so they only run once
            // containers exist.
            if (ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                PositionElements();

                // Retries an Animate call that returned early because its container was not
                // generated yet.
                if (_pendingAnimate)
                {
                    _pendingAnimate = false;
                    Animate(_counter);
                }
            }
        }

        private void ItemContainerGeneratorItemsChanged(object sender, System.Windows.Controls.Primitives.ItemsChangedEventArgs e)
        {
            // Only the first change starts the cycle; later changes leave the running loop alone.
            if (!_isStarted)
            {
                _isStarted = true;
                Start();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Parks every generated container at Canvas.Top equal to the canvas height, just below the
        /// visible area, and sets its horizontal position; items without a container are skipped.
        /// For example, a 50-wide container on a 200-wide canvas gets Left = (200 − 50) / 2 = 75
        /// when centered.
        /// </summary>
        private void PositionElements()
        {
            foreach (var item in Items)
            {
                var container = (FrameworkElement)ItemContainerGenerator.ContainerFromItem(item);

                if (container != null)
                {
                    Canvas.SetTop(container, _canvas.ActualHeight);

                    switch (ContentAlignment)
                    {
                        case HorizontalAlignment.Center:
                        case HorizontalAlignment.Stretch:
                            Canvas.SetLeft(container, (_canvas.ActualWidth - container.ActualWidth) / 2);
                            break;
                        case HorizontalAlignment.Left:
                            Canvas.SetLeft(container, 0 + Padding.Left);
                            break;
                        case HorizontalAlignment.Right:
                            // Right alignment sets Canvas.Right, not Left, so the offset is
                            // measured from the canvas's right edge.
                            Canvas.SetRight(container, 0 + Padding.Right);
                            break;
                    }

                    container.ClipToBounds = true;
                }
            }
        }

        #region API

        /// <summary>
        /// Positions the containers if they are ready and then animates from index 0; if the first
        /// container is missing, Animate defers itself.
        /// </summary>
        public void Start()
        {
            if (ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                PositionElements();
            }

            _counter = 0;
            Animate(_counter);
        }

        /// <summary>
        /// Stops the current storyboard and removes every child of the canvas.
        /// </summary>
        public void Stop()
        {
            _sb.Stop();
            _canvas.Children.Clear();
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
        /// Stopping first keeps the old storyboard from finishing and advancing a second time; the
        /// completion handler then steps to the next index with wraparound.
        /// </summary>
        public void Next()
        {
            _sb.Stop();
            AnimationCompleted(null, null);
        }

        /// <summary>
        /// Steps back one item. From index 0, or from any index beyond Items.Count, it jumps to the
        /// last item: with 3 items, 0 becomes 2 and 2 becomes 1.
        /// </summary>
        public void Previous()
        {
            _sb.Stop();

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

        /// <summary>
        /// Builds and starts the four-keyframe Canvas.Top animation for one item; index must lie in
        /// 0..Items.Count − 1.
        /// </summary>
        private void Animate(int index)
        {
            if (Items.Count == 0)
            {
                _isStarted = false;
                return;
            }

            // The container for this index must already be generated, because its ActualHeight is
            // read below. If it is not, the StatusChanged handler animates once generation ends.
            var item = (FrameworkElement)ItemContainerGenerator.ContainerFromItem(Items[index]);
            if (item == null)
            {
                _pendingAnimate = true;
                return;
            }
            // With a 100-high canvas and a 20-high item: start at 100 (below the canvas), center
            // at (100 − 20) / 2 = 40, end at −20 (just above the top edge).
            var top = _canvas.ActualHeight;
            var center = (_canvas.ActualHeight - item.ActualHeight) / 2;
            var bottom = item.ActualHeight * -1;
            // The key times are 0, T, T + D and 2T + D for transition T and display D, which gives
            // 0, 1, 2 and 3 seconds with the defaults.
            var times = new System.Collections.Generic.List<KeyTime>()
                {
                    System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0)),
                    System.Windows.Media.Animation.KeyTime.FromTimeSpan(TransitionDuration),
                    System.Windows.Media.Animation.KeyTime.FromTimeSpan(TransitionDuration + DisplayDuration),
                    System.Windows.Media.Animation.KeyTime.FromTimeSpan(TransitionDuration + DisplayDuration + TransitionDuration)
                };

            var da = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();

            switch (Animation)
            {
                // BackEase with amplitude 0.3 overshoots the center a little on arrival and pulls
                // back a little before it leaves.
                case TickerAnimation.Elastic:
                    var easeOut = new System.Windows.Media.Animation.BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.3 };
                    var easeIn = new System.Windows.Media.Animation.BackEase { EasingMode = EasingMode.EaseIn, Amplitude = 0.3 };
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(top, times[0]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(center, times[1], easeOut));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(center, times[2]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(bottom, times[3], easeIn));
                    break;

                // These keyframes have no easing function, so both movements run at constant
                // speed.
                case TickerAnimation.Slide:
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(top, times[0]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(center, times[1]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(center, times[2]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(bottom, times[3]));
                    break;

                // CubicEase slows down into the center and speeds up on the way out.
                case TickerAnimation.Ease:
                    var easeOut2 = new System.Windows.Media.Animation.CubicEase { EasingMode = EasingMode.EaseOut };
                    var easeIn2 = new System.Windows.Media.Animation.CubicEase { EasingMode = EasingMode.EaseIn };
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(top, times[0]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(center, times[1], easeOut2));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(center, times[2]));
                    da.KeyFrames.Add(new EasingDoubleKeyFrame(bottom, times[3], easeIn2));
                    break;
            }

            // The attached Canvas.Top of the container is animated, so the container has to be a
            // child of the canvas for the movement to show.
            Storyboard.SetTargetProperty(da, new PropertyPath(Canvas.TopProperty));
            Storyboard.SetTarget(da, item);

            // Each item gets a fresh storyboard; its Completed handler animates the next item, and
            // that chain is what forms the loop.
            _sb = new Storyboard();
            _sb.Children.Add(da);
            _sb.Completed += AnimationCompleted;

            _sb.Begin();
        }

        private void AnimationCompleted(object sender, EventArgs e)
        {
            // With 3 items, index 2 wraps to 0; any other index moves up by one.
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
