/*
 * Attaches a MinimalHeight double to an element and mirrors it into the element's MinHeight. A
 * nonzero value is copied straight across. Setting it to zero queues, through the dispatcher at
 * Normal priority, a 600 ms keyframe animation that shrinks MinHeight from the current
 * ActualHeight to half of it. When the animation ends, it is stopped and MinHeight is cleared to
 * 0.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Controls.Notifications
{
    public static class MinimalHeightAnimator
    {
        public static readonly DependencyProperty MinimalHeightProperty =
            DependencyProperty.RegisterAttached("MinimalHeight", typeof(double), typeof(MinimalHeightAnimator),
                                                new PropertyMetadata(0.0, MinimalHeightChanged));

        public static void SetMinimalHeight(DependencyObject element, double value)
        {
            element.SetValue(MinimalHeightProperty, value);
        }

        public static double GetMinimalHeight(DependencyObject element)
        {
            return (double) element.GetValue(MinimalHeightProperty);
        }

        static void MinimalHeightChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the property is attached to anything that is not a
            // FrameworkElement.
            var target = (FrameworkElement) sender;
            double newValue = (double) e.NewValue;
            if (newValue == 0)
            {
                target.Dispatcher.RunAsync(() =>
                    {
                        // ActualHeight is read when the queued action runs, not when the value
                        // changed. For example, 200 gives keyframes of 200 at 0 ms, 160 at 300 ms
                        // and 100 at 600 ms.
                        var contentAnimation = new DoubleAnimationUsingKeyFrames();
                        contentAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(target.ActualHeight, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0))));
                        contentAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(target.ActualHeight * 0.8, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, 300))));
                        contentAnimation.KeyFrames.Add(new SplineDoubleKeyFrame(target.ActualHeight * 0.5, KeyTime.FromTimeSpan(new TimeSpan(0, 0, 0, 0, 600))));
                        Storyboard.SetTargetProperty(contentAnimation, new PropertyPath(FrameworkElement.MinHeightProperty));

                        var fadeInStoryboard = new Storyboard();
                        fadeInStoryboard.Children.Add(contentAnimation);
                        fadeInStoryboard.Completed += (s, a) =>
                        {
                            // Stopping removes the held animated value. Without this, the value
                            // held at the end of the animation would hide the local MinHeight of 0
                            // set below.
                            fadeInStoryboard.Stop(target);
                            target.MinHeight = 0;
                        };
                        // Passing true makes the storyboard controllable, which the Stop(target)
                        // call above requires.
                        fadeInStoryboard.Begin(target, true);
                    }, DispatcherPriority.Normal);
            }
            else
            {
                target.MinHeight = newValue;
            }
        }
    }
}
