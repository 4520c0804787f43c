/*
 * Abstract base for element transitions. A subclass's Create must set Element and Storyboard
 * before Begin runs that storyboard against Element. The shared settings, Direction, Delay,
 * Duration and EasingFunction, feed BuildAnimation, which subclasses call to build a keyframe
 * animation of one property.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

namespace PointMap.Wpf
{
    public abstract class Transition : DependencyObject
    {
        /// <summary>
        /// Direction of transition
        /// </summary>
        public TransitionDirection Direction { get; set; }

        /// <summary>
        /// UIelement to Transition In and Out
        /// </summary>
        public FrameworkElement Element { get; set; }

        /// <summary>
        /// Length of time the transition takes.
        /// Default is 0.5 seconds.
        /// </summary>
        public Duration Duration { get; set; }

        /// <summary>
        /// Delay of time before the transition starts.
        /// Default is 0 seconds.
        /// </summary>
        public Duration Delay { get; set; }

        /// <summary>
        /// EasingFunction to use when animating the transition
        /// </summary>
        public EasingFunction EasingFunction { get; set; }

        /// <summary>
        /// Storyboard to run against the UIElement
        /// </summary>
        public Storyboard Storyboard { get; set; }

        /// <summary>
        /// By default there is no delay and the motion takes half a second.
        /// </summary>
        public Transition()
        {
            Delay = new Duration(TimeSpan.FromSeconds(0));
            Duration = new Duration(TimeSpan.FromSeconds(0.5));
        }

        public void Begin()
        {
            Storyboard.Begin(Element);
        }

        public abstract void Create(FrameworkElement element);

        /// <summary>
        /// Holds `from` until Delay has passed, then eases to `to` over Duration. Example: Delay
        /// 0.2 s, Duration 0.5 s, from 300 and to 0 give frames at 0 (300), 0.2 s (300) and 0.7 s
        /// (0). Delay and Duration must both hold a TimeSpan, because reading .TimeSpan on
        /// Automatic or Forever throws.
        /// </summary>
        internal DoubleAnimationUsingKeyFrames BuildAnimation(double from, double to)
        {
            var storyboard = new DoubleAnimationUsingKeyFrames();
            var delayKeyTime = KeyTime.FromTimeSpan(Delay.TimeSpan);
            var durationKeyTime = delayKeyTime.TimeSpan + Duration.TimeSpan;

            EasingFunctionBase easingFunction;

            // Ease is a cubic ease-out. Elastic is a back ease-out whose amplitude of 0.3
            // overshoots `to` slightly before it settles. Any other value gives a sine
            // ease-in-out.
            switch (EasingFunction)
            {
                case EasingFunction.Ease:
                    easingFunction = new CubicEase
                    {
                        EasingMode = EasingMode.EaseOut
                    };
                    break;

                case EasingFunction.Elastic:
                    easingFunction = new BackEase()
                    {
                        EasingMode = EasingMode.EaseOut,
                        Amplitude = 0.3
                    };
                    break;

                default:
                    easingFunction = new SineEase
                    {
                        EasingMode = EasingMode.EaseInOut
                    };
                    break;
            }

            var from0Frame = new EasingDoubleKeyFrame(from);
            var fromFrame = new EasingDoubleKeyFrame(from, delayKeyTime);
            var toFrame = new EasingDoubleKeyFrame(to, durationKeyTime, easingFunction);

            storyboard.KeyFrames.Add(from0Frame);
            storyboard.KeyFrames.Add(fromFrame);
            storyboard.KeyFrames.Add(toFrame);

            return storyboard;
        }
    }
}
