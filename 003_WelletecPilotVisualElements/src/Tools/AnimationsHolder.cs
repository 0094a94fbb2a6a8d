 /*
  * Builds keyframed opacity and size storyboards for fading windows, notifications and other
  * elements. The window fade-out is bound to the window by name. The other storyboards have no
  * target, so the caller must begin them on the element they should animate.
  */
 using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class AnimationsHolder
    {
        public static Storyboard GetWindowFadeoutAnimation(this Window window, int visibilitydDuration, int fadeoutDuration)
        {
            var animation = new DoubleAnimationUsingKeyFrames();

            animation.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0))));
            // Opacity holds at 1 until the fade starts. For example, visibility 5 and fade-out 2
            // keep the window fully opaque from 0 to 3 s and fade it to 0 between 3 and 5 s. Both
            // arguments are whole seconds, and the fade-out must not exceed the visibility, or
            // this keyframe time becomes negative.
            animation.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(new TimeSpan(0, 0, visibilitydDuration - fadeoutDuration))));
            animation.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(new TimeSpan(0, 0, visibilitydDuration))));

            // The storyboard finds its target by name, so the window needs a Name for the
            // animation to resolve.
            Storyboard.SetTargetName(animation, window.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));

            return new Storyboard
                       {
                           Children =
                               {
                                   animation
                               }
                       };
        }

        public static Storyboard GetNotificationContentPresenterFadeoutAnimation(this FrameworkElement notificationContainer)
        {
            // The element is right-aligned before its width shrinks, so it collapses toward its
            // right edge.
            notificationContainer.HorizontalAlignment = HorizontalAlignment.Right;
            var opacityAnimation = new DoubleAnimationUsingKeyFrames();

            opacityAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0))));

            // Fades out over the first 200 ms, at the same time as the width animation.
            opacityAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200))));
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));

            var widthAnimation = new DoubleAnimationUsingKeyFrames();
            // The starting width and height are the ActualWidth and ActualHeight read when this
            // method is called, so the element should already be laid out. The width shrinks to 1
            // by 200 ms.
            widthAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(notificationContainer.ActualWidth, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0))));
            widthAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200))));
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(FrameworkElement.WidthProperty));

            var heightAnimation = new DoubleAnimationUsingKeyFrames();
            // The height collapses to 0 between 200 and 400 ms, after the opacity and width
            // keyframes have finished.
            heightAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(notificationContainer.ActualHeight, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(200))));
            heightAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(400))));
            Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(FrameworkElement.HeightProperty));

            return new Storyboard
                       {
                           Children =
                               {
                                   opacityAnimation,
                                   widthAnimation,
                                   heightAnimation
                               }
                       };
        }

        public static Storyboard GetFadeInAnimation(this FrameworkElement element)
        {
            var animation = new DoubleAnimationUsingKeyFrames();

            // Fades from transparent to fully opaque over 400 ms.
            animation.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0))));
            animation.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(400))));
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));

            return new Storyboard
                       {
                           Children =
                               {
                                   animation
                               }
                       };
        }
    }
}
