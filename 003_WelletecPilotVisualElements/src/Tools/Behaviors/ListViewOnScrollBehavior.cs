/*
 * Attached properties let a list control run a command when it is scrolled near one of its ends.
 * Setting Enabled to a direction other than None subscribes to the control's ScrollChanged event.
 * Each scroll then reads Suspended, ScrollTriggerRate and TriggerCommand from that same control
 * and executes the command with the direction that was reached. When IsMouseCaptured turns false
 * on a GenericListView, the same check runs again, so a scroll that ended with a mouse drag can
 * still fire the command.
 */
using System; 
using System.Windows; 
using System.Windows.Controls;
using System.Windows.Input; 

using Welletec.Pilot.VisualElements.Controls;
using Welletec.Pilot.Theme.Controls;
using Welletec.Pilot.Theme.Tools;
using IGenericListScroller = Welletec.Pilot.BimViewer.Controls.IGenericListScroller;
using ScrollDirection = Welletec.Pilot.BimViewer.Controls.Tools.Behaviors.ScrollDirection;
 
namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class ListViewOnScrollBehavior
    {
        /// <summary>
        /// Holds ScrollDirection flags, so Down and Up are tested separately; None detaches the
        /// scroll handler.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty =
          DependencyProperty.RegisterAttached("Enabled", typeof(ScrollDirection), typeof(ListViewOnScrollBehavior), new PropertyMetadata(ScrollDirection.None, EnabledChanged));

        /// <summary>
        /// Fraction of the scrollable range, from 0 to 1, that must be reached before the command
        /// runs; the default of 1 fires only at the very end.
        /// </summary>
        public static readonly DependencyProperty ScrollTriggerRateProperty =
            DependencyProperty.RegisterAttached("ScrollTriggerRate", typeof(Double), typeof(ListViewOnScrollBehavior), new PropertyMetadata(1d));

        public static readonly DependencyProperty TriggerCommandProperty =
            DependencyProperty.RegisterAttached("TriggerCommand", typeof(ICommand), typeof(ListViewOnScrollBehavior), new PropertyMetadata(default(ICommand)));

        /// <summary>
        /// While true, scroll changes are ignored, not queued, so nothing fires for scrolling done
        /// in that time.
        /// </summary>
        public static readonly DependencyProperty SuspendedProperty =
          DependencyProperty.RegisterAttached("Suspended", typeof(Boolean), typeof(ListViewOnScrollBehavior), new PropertyMetadata(false));
        

        public static readonly DependencyProperty IsMouseCapturedProperty =
            DependencyProperty.RegisterAttached("IsMouseCaptured", typeof(Boolean), typeof(ListViewOnScrollBehavior), new PropertyMetadata(false, OnIsMouseCapturedChanged));
 
        public static void SetIsMouseCaptured(DependencyObject element, Boolean value)
        {
            element.SetValue(IsMouseCapturedProperty, value);
        }

        public static Boolean GetIsMouseCaptured(DependencyObject element)
        {
            return (Boolean)element.GetValue(IsMouseCapturedProperty);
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

        public static void SetScrollTriggerRate(DependencyObject element, Double value)
        {
            element.SetValue(ScrollTriggerRateProperty, value);
        }

        public static Double GetScrollTriggerRate(DependencyObject element)
        {
            return (Double)element.GetValue(ScrollTriggerRateProperty);
        }

        public static void SetSuspended(DependencyObject element, Boolean value)
        {
            element.SetValue(SuspendedProperty, value);
        }

        public static Boolean GetSuspended(DependencyObject element)
        {
            return (Boolean)element.GetValue(SuspendedProperty);
        }

        private static void EnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var scrolable = sender as IGenericListScroller;
            if (scrolable == null) return;
            var direction = (ScrollDirection)e.NewValue;
            var oldValue = (ScrollDirection)e.OldValue;

            // Subscription happens only on the move away from None, so switching between non-None
            // values does not add the handler a second time.
            if (direction == ScrollDirection.None)
                scrolable.ScrollChanged -= ListViewScrollChanged;

            if (direction != ScrollDirection.None && oldValue == ScrollDirection.None)
                scrolable.ScrollChanged += ListViewScrollChanged;
        }

        private static void ListViewScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Assumes the sender is a ListBox and the event source is its ScrollViewer; either
            // cast throws otherwise.
            ListViewScrollChangedCore((ListBox)sender, (ScrollViewer)e.OriginalSource, e.VerticalChange);
        }

        /// <summary>
        /// A null verticalChange means the call did not come from a scroll event, and it is treated
        /// as a change of 1.
        /// </summary>
        private static void ListViewScrollChangedCore(ListBox listView, ScrollViewer scrollViewer, Double? verticalChange)
        {
            if ((Boolean)listView.GetValue(SuspendedProperty)) return;
            var direction = (ScrollDirection)listView.GetValue(EnabledProperty);
            if (direction == ScrollDirection.None) return;

            // Position as a fraction of the scrollable height: an offset of 450 out of 500 gives
            // 0.9, so Down is checked with 0.9 and Up with 0.1.
            var delta = scrollViewer.VerticalOffset / scrollViewer.ScrollableHeight;
            var triggerRate = (Double)listView.GetValue(ScrollTriggerRateProperty);
            Action<ScrollDirection, Double, Double> executor = (scrollDirection, rate, vChange) =>
            {
                // Only movement toward the end being checked counts, and nothing fires while the
                // mouse is captured inside the viewer, such as during a thumb drag.
                if (vChange > 0 && rate >= triggerRate && !scrollViewer.IsMouseCaptureWithin)
                {
                    var command = (ICommand)listView.GetValue(TriggerCommandProperty);
                    if (command != null && command.CanExecute(scrollDirection))
                        command.Execute(scrollDirection);
                }
            };
            if (direction.HasFlag(ScrollDirection.Down))
                executor.Invoke(ScrollDirection.Down, delta, verticalChange ?? 1d);
            // Up measures the distance from the top, so the fraction is inverted and the change is
            // negated, which turns upward scrolling into a positive value.
            if (direction.HasFlag(ScrollDirection.Up))
                executor.Invoke(ScrollDirection.Up, 1d - delta, (verticalChange ?? 1d) * -1);
        }

        private static void OnIsMouseCapturedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs a)
        {
            var scroller = (sender as GenericListView)?.ScrollViewer;
            // Only the change to false re-runs the check, which covers a scroll that was skipped
            // while capture was held.
            if ((Boolean?)a.NewValue == false && scroller != null)
            {
                ListViewScrollChangedCore((ListBox)sender, scroller, null);
            }
        }
    }
}
