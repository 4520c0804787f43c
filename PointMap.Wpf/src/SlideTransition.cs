/*
 * Slides an element in or out by one full width or height. Create stores the element and builds a
 * storyboard, and the base class's Begin runs it. Both directions put a fresh TranslateTransform
 * on the element as its RenderTransform. They animate one axis of it through the base
 * BuildAnimation, so Delay, Duration and EasingFunction apply. Showing makes the element visible
 * first and animates from the offset back to zero. Hiding animates from zero to the offset and
 * sets Hidden only when the storyboard completes.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PointMap.Wpf
{
    public class SlideTransition : Transition
    {
        /// <summary>
        /// SlideDirection
        /// </summary>
        public SlideDirection SlideDirection { get; set; }

        /// <summary>
        /// Offsets come from ActualWidth and ActualHeight at the time Create runs, so an element
        /// that is not laid out yet (size 0) does not move. Example: width 300 gives X = 300 for
        /// LeftToRight and X = -300 for RightToLeft. Any direction value not listed keeps both X
        /// and Y at 0.
        /// </summary>
        private TranslateTransform GetTranslateTransform()
        {
            var transform = new TranslateTransform
            {
                X = 0,
                Y = 0
            };

            var size = new Size(Element.ActualWidth, Element.ActualHeight);

            switch (SlideDirection)
            {
                case SlideDirection.LeftToRight:
                    transform.X = size.Width;
                    break;
                case SlideDirection.RightToLeft:
                    transform.X = -size.Width;
                    break;
                case SlideDirection.BottomToTop:
                    transform.Y = size.Height;
                    break;
                case SlideDirection.TopToBottom:
                    transform.Y = -size.Height;
                    break;
            }

            return transform;
        }

        private Storyboard ShowStoryboard()
        {
            //Storyboard
             var storyboard = new Storyboard();

            //TransformX
            var translateTransform = GetTranslateTransform();

            // This replaces any RenderTransform the element had. SetTarget below aims the
            // animation at this same object, so the offset shown on screen is the one being
            // animated.
            Element.RenderTransform = translateTransform;

            DoubleAnimationUsingKeyFrames storyboardAnimationValueX;

            // Horizontal directions animate X from the offset to 0, which is 300 to 0 in the
            // example above. Every other direction animates Y.
            if (SlideDirection == SlideDirection.LeftToRight ||
                SlideDirection == SlideDirection.RightToLeft)
            {
                storyboardAnimationValueX = BuildAnimation(translateTransform.X, 0);

                Storyboard.SetTargetProperty(storyboardAnimationValueX, new PropertyPath(TranslateTransform.XProperty));
            }
            else
            {
                storyboardAnimationValueX = BuildAnimation(translateTransform.Y, 0);

                Storyboard.SetTargetProperty(storyboardAnimationValueX, new PropertyPath(TranslateTransform.YProperty));
            }

            Storyboard.SetTarget(storyboardAnimationValueX, translateTransform);

            storyboard.Children.Add(storyboardAnimationValueX);

            return storyboard;
        }

        private Storyboard HideStoryboard()
        {
            //Storyboard
            var storyboard = new Storyboard();

            //Transform
            var translateTransform = GetTranslateTransform();

            Element.RenderTransform = translateTransform;

            DoubleAnimationUsingKeyFrames storyboardAnimationValueX;

            if (SlideDirection == SlideDirection.LeftToRight ||
                SlideDirection == SlideDirection.RightToLeft)
            {
                storyboardAnimationValueX = BuildAnimation(0, translateTransform.X);

                Storyboard.SetTargetProperty(storyboardAnimationValueX, new PropertyPath(TranslateTransform.XProperty));
            }
            else
            {
                storyboardAnimationValueX = BuildAnimation(0, translateTransform.Y);

                Storyboard.SetTargetProperty(storyboardAnimationValueX, new PropertyPath(TranslateTransform.YProperty));
            }
            
            Storyboard.SetTarget(storyboardAnimationValueX, translateTransform);

            storyboard.Children.Add(storyboardAnimationValueX);

            return storyboard;
        }

        public override void Create(FrameworkElement element)
        {
            Element = element;

            if (Direction == TransitionDirection.Show)
            {
                Element.Visibility = Visibility.Visible;

                Storyboard = ShowStoryboard();
            }

            else
            {
                Storyboard = HideStoryboard();

                // Hidden, unlike Collapsed, keeps the element's layout slot. Each Create builds a
                // new storyboard, so this handler is never added twice to one storyboard.
                Storyboard.Completed += (d, e) => { Element.Visibility = Visibility.Hidden; };
            }
        }
    }
}
