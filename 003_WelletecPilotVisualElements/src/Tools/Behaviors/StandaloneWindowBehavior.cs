/*
 * Detaches a window from its owner. Once the window has loaded, it brings the window to the front
 * by turning Topmost on and off around Focus. The window ends up active without staying always on
 * top.
 */
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class StandaloneWindowBehavior
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached (
                "Enable", typeof (bool), typeof (StandaloneWindowBehavior),
                new PropertyMetadata (false, Enable));

        public static void SetEnable (UIElement element, bool value)
        {
            element.SetValue (EnableProperty, value);
        }

        public static bool GetEnable (UIElement element)
        {
            return (bool)element.GetValue (EnableProperty);
        }

        /// <summary>
        /// Acts only on Window instances and only when the value becomes true. Setting the value to
        /// false changes nothing here.
        /// </summary>
        static void Enable (DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var window = sender as Window;
            if (window == null || !(bool)e.NewValue) return;
            window.Owner = null;

            window.Loaded += (s, a) =>
            {
                window.Topmost = true;
                window.Focus();
                window.Topmost = false;
            };
        }
    }
}
