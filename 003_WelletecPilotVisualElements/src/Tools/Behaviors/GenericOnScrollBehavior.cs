/*
 * Attached properties that let a list-scrolling control run a command when its scroll position
 * reaches a threshold near the top or bottom. Setting Enabled to anything but None hooks the
 * control's ScrollChanged event. Each scroll change then measures how far the viewer has moved
 * toward each enabled edge and runs TriggerCommand with that direction as its parameter.
 * Suspended, ScrollTriggerRate and TriggerCommand are read on every event, so they can change
 * while the event is hooked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using IGenericListScroller = Welletec.Pilot.BimViewer.Controls.IGenericListScroller;
using ScrollDirection = Welletec.Pilot.BimViewer.Controls.Tools.Behaviors.ScrollDirection;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class GenericOnScrollBehavior
    {
        /// <summary>
        /// Tested with HasFlag for Down and Up, so a value holding both flags checks both edges.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(ScrollDirection),
                typeof(GenericOnScrollBehavior), new PropertyMetadata(ScrollDirection.None, EnabledChanged));

        /// <summary>
        /// Progress toward the edge being approached, from 0 to 1, that must be reached before
        /// firing; the default 1 means the viewer must sit at the very end.
        /// </summary>
        public static readonly DependencyProperty ScrollTriggerRateProperty =
            DependencyProperty.RegisterAttached("ScrollTriggerRate", typeof(double), typeof(GenericOnScrollBehavior), new PropertyMetadata(1D));

        public static readonly DependencyProperty TriggerCommandProperty =
            DependencyProperty.RegisterAttached("TriggerCommand", typeof(ICommand), typeof(GenericOnScrollBehavior), new PropertyMetadata(null));

        /// <summary>
        /// While true, every scroll change is ignored, including the recheck after mouse release.
        /// </summary>
        public static readonly DependencyProperty SuspendedProperty =
            DependencyProperty.RegisterAttached("Suspended", typeof(bool), typeof(GenericOnScrollBehavior), new PropertyMetadata(false));

        public static readonly DependencyProperty IsMouseCapturedProperty =
            DependencyProperty.RegisterAttached("IsMouseCaptured", typeof(bool),
                typeof(GenericOnScrollBehavior), new PropertyMetadata(false, OnIsMouseCapturedChanged));

        public static void SetIsMouseCaptured(DependencyObject element, bool value)
        {
            element.SetValue(IsMouseCapturedProperty, value);
        }

        public static bool GetIsMouseCaptured(DependencyObject element)
        {
            return (bool)element.GetValue(IsMouseCapturedProperty);
        }

        public static void SetEnabled(DependencyObject element, ScrollDirection value)
        {
            element.SetValue(EnabledProperty, value);
        }

        public static ScrollDirection GetEnabled(DependencyObject element)
        {
            return (ScrollDirection)element.GetValue(EnabledProperty);
        }

        public static void SetTriggerCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(TriggerCommandProperty, value);
        }

        public static ICommand GetTriggerCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(TriggerCommandProperty);
        }

        public static void SetScrollTriggerRate(DependencyObject element, double value)
        {
            element.SetValue(ScrollTriggerRateProperty, value);
        }

        public static double GetScrollTriggerRate(DependencyObject element)
        {
            return (double)element.GetValue(ScrollTriggerRateProperty);
        }

        public static void SetSuspended(DependencyObject element, bool value)
        {
            element.SetValue(SuspendedProperty, value);
        }

        public static bool GetSuspended(DependencyObject element)
        {
            return (bool)element.GetValue(SuspendedProperty);
        }

        private static void EnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Only IGenericListScroller elements get the handler; on other elements the value is
            // stored without effect.
            if (!(sender is IGenericListScroller scrollable))
            {
                return;
            }

            var newVal = (ScrollDirection)e.NewValue;
            var oldVal = (ScrollDirection)e.OldValue;

            if (newVal == ScrollDirection.None)
            {
                scrollable.ScrollChanged -= OnSourceScrollChanged;
            }

            // The handler is added only when leaving None, so switching between Down and Up keeps
            // a single subscription.
            if (newVal != ScrollDirection.None && oldVal == ScrollDirection.None)
            {
                scrollable.ScrollChanged += OnSourceScrollChanged;
            }
        }

        private static void OnSourceScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The sender must be a FrameworkElement carrying the attached values, and
            // OriginalSource must be the ScrollViewer, or the casts throw.
            OnSourceScrollChangedCore((FrameworkElement)sender, (ScrollViewer)e.OriginalSource, e.VerticalChange);
        }

        private static void OnSourceScrollChangedCore(FrameworkElement scrollSource, ScrollViewer scrollViewer, double? verticalChange)
        {
            var isSuspended = (bool)scrollSource.GetValue(SuspendedProperty);
            if (isSuspended)
            {
                return;
            }

            var enabledDirection = (ScrollDirection)scrollSource.GetValue(EnabledProperty);
            if (enabledDirection == ScrollDirection.None)
            {
                return;
            }

            // 0 at the top, 1 at the bottom. Example: offset 450 of scrollable height 500 gives
            // 0.9, so Down sees 0.9 and Up sees 0.1. With nothing to scroll, 0/0 gives NaN and no
            // comparison below passes.
            var vDelta = scrollViewer.VerticalOffset / scrollViewer.ScrollableHeight;
            var triggerRate = (double)scrollSource.GetValue(ScrollTriggerRateProperty);

            var triggerFunc = new Action<ScrollDirection, double, double>((scrollDirection, r, vChange) =>
            {
                // Fires only when moving toward the edge, far enough along, and not while mouse
                // capture is inside the viewer, as during a thumb drag.
                if (vChange > 0 && r >= triggerRate && !scrollViewer.IsMouseCaptureWithin)
                {
                    var command = (ICommand) scrollSource.GetValue(TriggerCommandProperty);
                    if (command != null && command.CanExecute(scrollDirection))
                    {
                        command.Execute(scrollDirection);
                    }
                }
            });


            if (enabledDirection.HasFlag(ScrollDirection.Down))
            {
                // A null change comes from the mouse-release path and counts as +1. Down can then
                // pass, and Up, which gets it as a move toward the top, can pass too.
                triggerFunc(ScrollDirection.Down, vDelta, verticalChange ?? 1);
            }

            if (enabledDirection.HasFlag(ScrollDirection.Up))
            {
                // Up measures distance from the bottom and negates the change, so scrolling
                // upward, a negative VerticalChange, counts as positive progress.
                triggerFunc(ScrollDirection.Up, 1 - vDelta, (verticalChange ?? -1) * -1);
            }
        }

        private static void OnIsMouseCapturedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs a)
        {
            var scrollViewer = (sender as IGenericListScroller)?.ScrollViewer;
            // Only a change to false acts, and only on an IGenericListScroller that has a
            // ScrollViewer.
            if (a.NewValue is bool val && val == false && scrollViewer != null)
            {
                // Rechecks once capture ends, because scroll changes during the drag were skipped
                // by the capture test.
                OnSourceScrollChangedCore((FrameworkElement)sender, scrollViewer, null);
            }
        }
    }
}
