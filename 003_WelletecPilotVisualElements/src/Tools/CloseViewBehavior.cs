/*
 * Attached property that closes a window when set. Any non-null value, true or false, is passed to
 * CloseWithResult as the window's result, while the default null closes nothing.
 */
using System.Windows;
using Welletec.Pilot.VisualElements.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class CloseViewBehavior
    {
        public static readonly DependencyProperty CloseViewProperty =
            DependencyProperty.RegisterAttached("CloseView", typeof (bool?), typeof (CloseViewBehavior),
                new PropertyMetadata(null, OnCloseViewChanged));

        public static bool? GetCloseView(Window obj)
        {
            return (bool?) obj.GetValue(CloseViewProperty);
        }

        public static void SetCloseView(Window obj, bool? value)
        {
            obj.SetValue(CloseViewProperty, value);
        }

        private static void OnCloseViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var result = args.NewValue as bool?;
            if (result != null)
            {
                // The cast throws if the property is set on anything other than a Window.
                var view = (Window)d;
                view.CloseWithResult(result.Value);
            }
        }
    }
}
