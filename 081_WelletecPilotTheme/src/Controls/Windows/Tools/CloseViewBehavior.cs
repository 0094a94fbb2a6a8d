/*
 * Lets a binding close a window: setting the CloseView attached property to true or false calls
 * CloseWithResult with that value, while null does nothing.
 */
namespace Welletec.Pilot.Theme.Controls.Windows.Tools
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    public class CloseViewBehavior
    {
        public static readonly DependencyProperty CloseViewProperty =
            DependencyProperty.RegisterAttached("CloseView", typeof(bool?), typeof(CloseViewBehavior), new PropertyMetadata(null, OnCloseViewChanged));

        public static bool? GetCloseView(Window obj)
        {
            return (bool?)obj.GetValue(CloseViewProperty);
        }

        public static void SetCloseView(Window obj, bool? value)
        {
            obj.SetValue(CloseViewProperty, value);
        }

        private static void OnCloseViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var closeResult = (bool?)args.NewValue;
            if (!closeResult.HasValue)
            {
                return;
            }

            var window = (Window)d;
            // The close is queued on the dispatcher at Loaded priority rather than run inside the
            // property-change callback. Setting the same value again raises no callback, so
            // closing a second time needs the value to change first.
            window.Dispatcher.BeginInvoke(
                DispatcherPriority.Loaded,
                new Action(() =>
                {
                    window.CloseWithResult(closeResult.Value);
                }));
        }
    }
}
