/*
 * An attached Enable property that, when true, marks every MouseDown on a FrameworkElement as
 * handled. Handlers further along the route that do not ask for handled events then skip it.
 */
using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.Theme.Tools
{
    public class HandledMouseDownBehaviour
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached(
                "Enable", typeof (bool), typeof (HandledMouseDownBehaviour), new PropertyMetadata(false, OnEnable));

        public static void SetEnable(DependencyObject element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(DependencyObject element)
        {
            return (bool)element.GetValue(EnableProperty);
        }

        private static void OnEnable(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var fe = sender as FrameworkElement;
            if (fe == null)
                return;
            // Senders that are not a FrameworkElement are ignored. Any value other than true
            // removes the handler, and removing one that was never added has no effect.
            if (e.NewValue as bool? == true)
                fe.MouseDown += OnMouseDown;
            else
                fe.MouseDown -= OnMouseDown;
        }

        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
