/*
 * Builds WPF storyboards that fade out notifications: one fades a whole window after it has been
 * shown for a while, the other fades and collapses a single notification's content. Both are
 * extension methods that only build and return a Storyboard, and nothing is started here. The
 * window animation keeps full opacity until the fade begins. The content animation first narrows
 * the element and fades it, then closes up its height.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Welletec.Pilot.Controls.Notifications
{
    static class NotificationWindowAnimationsHolder
    {
        /// <summary>
        /// Both durations are whole seconds because they go into TimeSpan(hours, minutes, seconds);
        /// e.g. visibility 5 and fadeout 1 keep opacity at 1 from 0 s to 4 s and bring it to 0 by 5
        /// s.
        /// </summary>
        public static Storyboard GetWindowFadeoutAnimation(this NotificationWindow window, int visibilitydDuration, int fadeoutDuration)
        {
            var doubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();

            doubleAnimationUsingKeyFrames.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0))));
            doubleAnimationUsingKeyFrames.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(new TimeSpan(0, 0, visibilitydDuration - fadeoutDuration))));
            doubleAnimationUsingKeyFrames.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(new TimeSpan(0, 0, visibilitydDuration))));

            // The storyboard resolves its target by this name, so the window needs a Name for the
            // animation to find it.
            Storyboard.SetTargetName(doubleAnimationUsingKeyFrames, window.Name);
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames, new PropertyPath(UIElement.OpacityProperty));

            return new Storyboard{Children = {doubleAnimationUsingKeyFrames},};
        }

        public static Storyboard GetNotificationContentPresenterFadeoutAnimation(this FrameworkElement notificationContainer)
        {
            // Right alignment pins the element's right side while its width animates, so it
            // narrows toward the right edge.
            notificationContainer.HorizontalAlignment = HorizontalAlignment.Right;

            var animationOpacity = new DoubleAnimationUsingKeyFrames();
            animationOpacity.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0))));
            animationOpacity.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200))));
            Storyboard.SetTargetProperty(animationOpacity, new PropertyPath(UIElement.OpacityProperty));

            var animationWidth = new DoubleAnimationUsingKeyFrames();
            // The start values are read from the current rendered size, so this method should be
            // called after layout has run.
            animationWidth.KeyFrames.Add(new SplineDoubleKeyFrame(notificationContainer.ActualWidth, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))));
            animationWidth.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200))));
            Storyboard.SetTargetProperty(animationWidth, new PropertyPath(FrameworkElement.WidthProperty));

            var animationHeight = new DoubleAnimationUsingKeyFrames();
            // Height stays at its measured value for the first 200 ms, while opacity and width
            // animate, and then drops to 0 by 400 ms, so the collapse happens in two stages.
            animationHeight.KeyFrames.Add(new SplineDoubleKeyFrame(notificationContainer.ActualHeight, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200))));
            animationHeight.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(400))));
            Storyboard.SetTargetProperty(animationHeight, new PropertyPath(FrameworkElement.HeightProperty));

            // These animations carry no target name, so they act on whichever element the
            // storyboard is begun on.
            return new Storyboard
                {
                    Children = {animationOpacity, animationWidth, animationHeight},
                };
        }
    }
}
