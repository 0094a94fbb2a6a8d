/*
 * Pushes keyboard focus onto an element that may not be ready yet by retrying. The attached Enable
 * property, when set to true, calls the FocusOnceLoaded extension for a FrameworkElement or
 * FrameworkContentElement. Each overload waits for the dispatcher to reach ContextIdle, then
 * starts a task that loops. The loop does every check and focus call on the element's thread
 * through Dispatcher.Invoke and sleeps 100 ms between attempts.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Welletec.Pilot.Client.Controls;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public static class FocusOnceLoadedExtensions
    {
        public static readonly DependencyProperty EnableProperty = DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(FocusOnceLoadedExtensions), new PropertyMetadata(false, Enable));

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
            var elementFramework = sender as FrameworkElement;
            var elementFrameworkContent = sender as FrameworkContentElement;

            var value = e.NewValue as bool?;
            // Only a change to true starts the retries; setting false later does not stop a loop
            // already running.
            if ((elementFramework == null && elementFrameworkContent == null) || (!value.HasValue || !value.Value))
            {
                return;
            }

            if (elementFramework != null)
            {
                elementFramework.FocusOnceLoaded();
            }

            if (elementFrameworkContent != null)
            {
                elementFrameworkContent.FocusOnceLoaded();
            }
        }

        /// <summary>
        /// Tries up to maxTimes times, 100 ms apart, until the element is loaded and holds keyboard
        /// focus within; with the default of 5 that is about half a second at most. With moveNext,
        /// focus moves on to the next element after each attempt. Without includeNested only focus on
        /// the element itself counts.
        /// </summary>
        public static void FocusOnceLoaded(this FrameworkElement me, int maxTimes = 5, bool moveNext = false, bool includeNested = true)
        {
            me.Dispatcher.RunAsync(() =>
            {
                // Dispatcher.Invoke blocks the loop until each step has run on the element's
                // thread, so the captured isFocusedAndLoaded and attempts are read only after they
                // were written.
                Task.Factory.StartNew(() =>
                {
                var isFocusedAndLoaded = false;
                var attempts = 0;
                while (!isFocusedAndLoaded && attempts < maxTimes)
                {
                    // The state is checked before each attempt, so one more focus attempt always
                    // follows a success. With maxTimes 5 and the element already focused and
                    // loaded, the first pass still focuses (and moves next if asked) unless
                    // TrySetFocus returns false, then the loop ends with attempts at 1. A maxTimes
                    // of 0 or less makes no attempt.
                    me.Dispatcher.Invoke(() => isFocusedAndLoaded = (includeNested ? me.IsKeyboardFocusWithin : me.IsKeyboardFocused) && me.IsLoaded);
                    me.Dispatcher.Invoke(() =>
                    {
                        if (ObjectsListSelectionBehavior.TrySetFocus(me) == false)
                        {
                            // After this, attempts++ brings the count above maxTimes, so the loop
                            // ends without Keyboard.Focus being called.
                            attempts = maxTimes; // exit while loop
                            return;
                        }

                        Keyboard.Focus(me);
                        if (moveNext)
                        {
                            me.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        }
                    });
                    attempts++;
                    Thread.Sleep(100);
                }
                });
            }, DispatcherPriority.ContextIdle);
        }

        public static void FocusOnceLoaded(this FrameworkContentElement me, int maxTimes = 5, bool moveNext = false)
        {
            me.Dispatcher.RunAsync(() =>
            {
                Task.Factory.StartNew(() =>
                {
                    var isFocusedAndLoaded = false;
                    var attempts = 0;

                    while (!isFocusedAndLoaded && attempts < maxTimes)
                    {
                        // Unlike the FrameworkElement overload there is no TrySetFocus gate, and
                        // focus within the element always counts because there is no includeNested
                        // option.
                        me.Dispatcher.Invoke(() => isFocusedAndLoaded = me.IsKeyboardFocusWithin && me.IsLoaded);
                        me.Dispatcher.Invoke(() =>
                        {
                            Keyboard.Focus(me);
                            if (moveNext)
                            {
                                me.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            }
                        });
                        attempts++;
                        Thread.Sleep(100);
                    }
                });
            }, DispatcherPriority.ContextIdle);
        }
    }
}
