/*
 * Builds a storyboard that animates an element's Opacity, fading in from 0 to 1 for Show and
 * fading out from 1 to 0 otherwise. It then stores the storyboard and element on the Transition
 * base, which runs them.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace PointMap.Wpf.Controls.Transitions
{
    public class FadeTransition : Transition
    {
        public override void Create(FrameworkElement element)
        {
            var storyboard = new Storyboard();

            DoubleAnimationUsingKeyFrames animation;
            if (this.Direction == TransitionDirection.Show)
            {
                // Opacity is set to 0 before the element becomes visible, so it does not show at
                // full opacity before the animation starts.
                element.Opacity = 0.0;
                element.Visibility = Visibility.Visible;

                animation = this.BuildAnimation(0.0, 1.0);
            }
            else
            {
                animation = this.BuildAnimation(1.0, 0.0);
                // Hidden is applied only once the fade-out ends; unlike Collapsed, it keeps the
                // element's layout space.
                animation.Completed += (d, e) =>
                {
                    element.Visibility = Visibility.Hidden;
                };
            }

            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(animation);

            this.Storyboard = storyboard;
            this.Element = element;
        }
    }
}
