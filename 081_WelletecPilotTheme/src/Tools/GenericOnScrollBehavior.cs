/*
 * Attached properties that let an IGenericListScroller run a command when the user scrolls near
 * its bottom or top. Setting Enabled away from None subscribes to the control's ScrollChanged.
 * Each scroll then computes the offset as a fraction of the scrollable height. For each enabled
 * direction whose fraction reaches ScrollTriggerRate, it executes TriggerCommand with that
 * direction. Suspended turns the checks off without unsubscribing, and setting IsMouseCaptured to
 * false re-runs the check with no scroll delta.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.Theme.Controls;
using IGenericListScroller = Welletec.Pilot.BimViewer.Controls.IGenericListScroller;
using ScrollDirection = Welletec.Pilot.BimViewer.Controls.Tools.Behaviors.ScrollDirection;

namespace Welletec.Pilot.Theme.Tools
{
    public class GenericOnScrollBehavior
    {
        /// <summary>
        /// Read with HasFlag for Down and for Up, so a value holding both bits checks both
        /// directions.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached(
            "Enabled", typeof (ScrollDirection), typeof (GenericOnScrollBehavior),
            new PropertyMetadata(ScrollDirection.None, EnabledChanged));

        /// <summary>
        /// The fraction of the range that must be reached; the default of 1 fires Down only at the
        /// bottom and Up only at the top.
        /// </summary>
        public static readonly DependencyProperty ScrollTriggerRateProperty = DependencyProperty.RegisterAttached(
            "ScrollTriggerRate", typeof (double), typeof (GenericOnScrollBehavior),
            new PropertyMetadata(1d));

        public static readonly DependencyProperty TriggerCommandProperty = DependencyProperty.RegisterAttached(
            "TriggerCommand", typeof (ICommand), typeof (GenericOnScrollBehavior),
            new PropertyMetadata(null));

        public static readonly DependencyProperty SuspendedProperty = DependencyProperty.RegisterAttached(
            "Suspended", typeof(bool), typeof (GenericOnScrollBehavior),
            new PropertyMetadata(false));

        public static readonly DependencyProperty IsMouseCapturedProperty = DependencyProperty.RegisterAttached(
            "IsMouseCaptured", typeof(bool), typeof (GenericOnScrollBehavior),
            new PropertyMetadata(false, OnIsMouseCapturedChanged));

        public static void SetIsMouseCaptured(DependencyObject element, bool value)
        {
            element.SetValue(IsMouseCapturedProperty, value);
        }

        public static bool GetIsMouseCaptured(DependencyObject element)
        {
            return (bool) element.GetValue(IsMouseCapturedProperty);
        }

        public static void SetEnabled(DependencyObject element, ScrollDirection value)
        {
            element.SetValue(EnabledProperty, value);
        }

        public static ScrollDirection GetEnabled(DependencyObject element)
        {
            return (ScrollDirection) element.GetValue(EnabledProperty);
        }

        public static void SetTriggerCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(TriggerCommandProperty, value);
        }

        public static ICommand GetTriggerCommand(DependencyObject element)
        {
            return (ICommand) element.GetValue(TriggerCommandProperty);
        }

        public static void SetScrollTriggerRate(DependencyObject element, double value)
        {
            element.SetValue(ScrollTriggerRateProperty, value);
        }

        public static double GetScrollTriggerRate(DependencyObject element)
        {
            return (double) element.GetValue(ScrollTriggerRateProperty);
        }

        public static void SetSuspended(DependencyObject element, bool value)
        {
            element.SetValue(SuspendedProperty, value);
        }

        public static bool GetSuspended(DependencyObject element)
        {
            return (bool)element.GetValue(SuspendedProperty);
        }

        /// <summary>
        /// Senders that are not IGenericListScroller are ignored. Going to None unsubscribes.
        /// Subscribing only on a change from None to another value keeps a switch between two
        /// non-None values from adding the handler twice.
        /// </summary>
        private static void EnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var listContol = sender as IGenericListScroller;
            if (listContol == null) return;
            var newValue = (ScrollDirection)e.NewValue;
            var oldValue = (ScrollDirection)e.OldValue;
            if (newValue == ScrollDirection.None)
                listContol.ScrollChanged -= OnSourceScrollChanged;
            if (newValue != ScrollDirection.None && oldValue == ScrollDirection.None)
                listContol.ScrollChanged += OnSourceScrollChanged;
        }

        private static void OnSourceScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The event's original source must be a ScrollViewer and the sender a
            // FrameworkElement, or the casts throw.
            OnSourceScrollChangedCore((FrameworkElement)sender, (ScrollViewer)e.OriginalSource, e.VerticalChange);
        }

        private static void OnSourceScrollChangedCore(FrameworkElement scrollSource, ScrollViewer scrollViewer, double? verticalChange)
        {
            // Suspended is checked before anything else, so a suspended control stays subscribed
            // but never runs the command.
            if ((bool)scrollSource.GetValue(SuspendedProperty))
                return;
            var enabled = (ScrollDirection) scrollSource.GetValue(EnabledProperty);
            if (enabled == ScrollDirection.None) return;
            // Example: an offset of 450 out of 500 gives 0.9, so Down with a rate of 0.8 fires. Up
            // tests 1 - 0.9 = 0.1 and does not. With offset and scrollable height both 0, the
            // ratio is NaN, every comparison fails and nothing runs.
            var rate = scrollViewer.VerticalOffset / scrollViewer.ScrollableHeight;
            var scrollRate = (double)scrollSource.GetValue(ScrollTriggerRateProperty);
            Action<ScrollDirection, double, double> triggerAcion = (scrollDirection, r, vChange) =>
            {
                // A zero change never fires. A negative change also needs no mouse capture inside
                // the viewer, while a positive one depends on the ratio alone.
                if (vChange < 0
                    ? (Math.Abs(vChange) > 0 && r >= scrollRate && !scrollViewer.IsMouseCaptureWithin)
                    : (Math.Abs(vChange) > 0 && r >= scrollRate))
                {
                    var command = (ICommand) scrollSource.GetValue(TriggerCommandProperty);
                    // The direction is the parameter to both CanExecute and Execute, so one
                    // command can serve both ends.
                    if (command != null && command.CanExecute(scrollDirection))
                        command.Execute(scrollDirection);                    
                }
            };
            // The two directions are checked independently and can both fire in one call. Up
            // receives the mirrored ratio and the negated change. A null change becomes 1 for Down
            // and -1 for Up, so on the mouse-release path Up also requires no capture within the
            // viewer.
            if (enabled.HasFlag(ScrollDirection.Down))
                triggerAcion(ScrollDirection.Down, rate, verticalChange ?? 1);
            if (enabled.HasFlag(ScrollDirection.Up))
                triggerAcion(ScrollDirection.Up, 1 - rate, (verticalChange ?? 1) * -1);
        }

        private static void OnIsMouseCapturedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs a)
        {
            // Only a change to false re-checks, using the control's own ScrollViewer, so the
            // position reached while the mouse was captured is evaluated again.
            var target = (sender as IGenericListScroller)?.ScrollViewer;
            if ((a.NewValue as bool?) == false && target != null)
                OnSourceScrollChangedCore((FrameworkElement) sender, target, null);
        }
    }
}
