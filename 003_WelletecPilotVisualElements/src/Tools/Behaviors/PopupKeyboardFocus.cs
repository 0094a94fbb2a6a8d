/*
 * This attached behavior for a Popup moves keyboard focus into the popup when it opens and closes
 * it when Escape is pressed. Setting Enable hooks both handlers onto the popup. FocusTarget names
 * the element from which a focusable element is looked up at open time.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class PopupKeyboardFocus
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(PopupKeyboardFocus),
            new PropertyMetadata(false, Enable));

        public static readonly DependencyProperty FocusTargetProperty =
            DependencyProperty.RegisterAttached("FocusTarget", typeof(FrameworkElement), typeof(PopupKeyboardFocus),
              new PropertyMetadata(null));

        public static void SetEnable(UIElement element, bool value)
        {
            element.SetValue(EnableProperty, value);
        }

        public static bool GetEnable(UIElement element)
        {
            return (bool)element.GetValue(EnableProperty);
        }

        public static void SetFocusTarget(UIElement element, FrameworkElement value)
        {
            element.SetValue(FocusTargetProperty, value);
        }

        public static FrameworkElement GetFocusTarget(UIElement element)
        {
            return (FrameworkElement)element.GetValue(FocusTargetProperty);
        }

        private static void Enable(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if Enable is set on anything that is not a Popup.
            var popup = (Popup)sender;

            // FocusTarget is read each time the popup opens rather than when Enable is set.
            // Because of this, setting or changing the target later still takes effect.
            popup.Opened += (s, a) =>
            {
                var target = (FrameworkElement)popup.GetValue(FocusTargetProperty);
                if (target == null)
                {
                    return;
                }
                // The Focusable predicate narrows the target through FindChildElement. When no
                // match comes back, the popup opens without moving focus.
                target = target.FindChildElement<FrameworkElement>(x => x.Focusable);
                if (target == null)
                {
                    return;
                }
                target.Focus();
            };

            popup.PreviewKeyDown += (s, a) =>
            {
                // PreviewKeyDown tunnels from the popup down to the focused child, so the popup
                // sees Escape before the child handles it.
                if (a.Key == Key.Escape)
                {
                    popup.IsOpen = false;
                }
            };
        }
    }
}
