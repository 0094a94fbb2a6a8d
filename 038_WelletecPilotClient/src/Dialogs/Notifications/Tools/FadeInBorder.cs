/*
 * Border that expands and fades in the first time it is loaded. It starts with MaxHeight 0, so its
 * content stays hidden until the storyboard runs. Height and opacity are animated together; the
 * animation is then stopped and MaxHeight is left unlimited.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Welletec.Pilot.Client.Dialogs.Notifications.Tools
{
    public class FadeInBorder : Border
    {
        public FadeInBorder()
        {
            MaxHeight = 0;
            Loaded += OnFadeInBorderLoaded;
        }

        private void OnFadeInBorderLoaded(object sender, RoutedEventArgs e)
        {
            // Detaching the handler makes the animation run only on the first load, not when the
            // border is reloaded.
            Loaded -= OnFadeInBorderLoaded;

            var heightAnimation = new DoubleAnimationUsingKeyFrames();
            heightAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(new TimeSpan())));
            // MaxHeight grows to 100 over 500 ms, reaches 500 by 600 ms and is unlimited at 700
            // ms, while opacity reaches 1 at 500 ms.
            heightAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(100, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500))));
            heightAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(500, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(600))));
            heightAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(Double.PositiveInfinity, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(700))));
            Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(MaxHeightProperty));

            var opacityAnimation = new DoubleAnimationUsingKeyFrames();
            opacityAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(new TimeSpan())));
            opacityAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500))));
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(OpacityProperty));

            var fadeInStoryboard = new Storyboard();
            fadeInStoryboard.Children.Add(heightAnimation);
            fadeInStoryboard.Children.Add(opacityAnimation);
            fadeInStoryboard.Completed += delegate
            {
                // Stopping drops the animated values, which would restore the constructor's
                // MaxHeight of 0, so MaxHeight is set to infinity right after.
                fadeInStoryboard.Stop(this);
                MaxHeight = Double.PositiveInfinity;
            };
            // The storyboard must be begun as controllable for Stop(this) to act on it.
            fadeInStoryboard.Begin(this, true);
        }
    }
}
