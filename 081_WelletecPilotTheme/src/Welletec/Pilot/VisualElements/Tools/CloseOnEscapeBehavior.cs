/*
 * Lets XAML mark a Window with an attached boolean so that pressing Escape closes it through
 * CloseWithResult with a false result. Changing the property runs Enable, which subscribes the key
 * handler to the window's KeyDown event.
 */
using System.Windows;
using System.Windows.Input;
using Welletec.Pilot.Theme.Controls.Windows.Tools;

namespace Welletec.Pilot.VisualElements.Tools
{
    public class CloseOnEscapeBehavior
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(CloseOnEscapeBehavior),
                                                new PropertyMetadata(false, Enable));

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
            // Elements that are not a Window are ignored, so setting the property on them has no
            // effect.
            var window = sender as Window;
            if (window != null)
                window.KeyDown += OnPreviewKeyDown;
        }

        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys pass through untouched.
            if (e.Key == Key.Escape)
                ((Window)sender).CloseWithResult(false);
        }
    }
}
