/*
 * Focuses the first visible, focusable descendant of a FrameworkElement each time it becomes
 * visible, once its attached Enable property has been set to true. The visibility handler hands
 * the search to RunAsync at Normal priority and checks Enable and IsEnabled again when it runs.
 */
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class FocusOnceVisibleBehavior
    {
        public static readonly DependencyProperty DisableProperty = DependencyProperty.RegisterAttached("Disable", typeof(bool), typeof(FocusOnceVisibleBehavior), new PropertyMetadata(false));
        public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(FocusOnceVisibleBehavior), new PropertyMetadata(false, Enable));

        public static void SetDisable(DependencyObject element, bool value)
        {
            element.SetValue(DisableProperty, value);
        }

        public static bool GetDisable(DependencyObject element)
        {
            return (bool)element.GetValue(DisableProperty);
        }

        public static void SetEnable(DependencyObject element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(DependencyObject element)
        {
            return (bool)element.GetValue(EnableProperty);
        }

        private static void Enable(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var value = (bool)e.NewValue;
            // A false value only returns; it does not unsubscribe a handler added earlier.
            if (!value)
            {
                return;
            }
            var target = sender as FrameworkElement;
            if (target == null)
            {
                return;
            }

            target.IsVisibleChanged += (s, a) =>
            {
                // IsVisibleChanged also fires when the element is hidden; only the change to
                // visible goes on to focus.
                if (target.IsVisible)
                {
                    target.Dispatcher.RunAsync(() =>
                    {
                        // Enable is read again here rather than taken from the callback, so
                        // setting it to false after subscribing stops later focusing even though
                        // the handler stays. An element whose IsEnabled is false is skipped the
                        // same way.
                        var enable = (bool)target.GetValue(EnableProperty);
                        var noDisable = target.IsEnabled;
                        if (!enable || !noDisable)
                        {
                            return;
                        }

                        var firstFocusableChild = target.FindChild(x => x != null &&
                                                                        x.IsVisible &&
                                                                        x.Focusable);
                        firstFocusableChild?.Focus();
                    }, DispatcherPriority.Normal);
                }
            };
        }
    }
}
