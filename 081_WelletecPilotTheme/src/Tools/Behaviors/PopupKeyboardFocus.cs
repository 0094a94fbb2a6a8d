/*
 * Attached behavior for a Popup. Setting Enable hooks the popup's Opened event so that keyboard
 * focus moves to a focusable element found from the element given by FocusTarget. It also hooks
 * PreviewKeyDown so that Escape closes the popup. FocusTarget is read again on each opening, so it
 * can change after Enable is set.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Theme.Tools.Behaviors
{   
    public class PopupKeyboardFocus
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(PopupKeyboardFocus), new PropertyMetadata(false, Enable));

        public static readonly DependencyProperty FocusTargetProperty =
            DependencyProperty.RegisterAttached("FocusTarget", typeof(FrameworkElement), typeof(PopupKeyboardFocus), new PropertyMetadata(null));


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
            // The cast requires Enable to be set on a Popup. The handlers below are added on every
            // change of Enable, whether to true or false, because e.NewValue is not read.
            var popup = (Popup)sender;
            popup.Opened += (s, a) =>
            {
                var focusTarget = (FrameworkElement)popup.GetValue(FocusTargetProperty);
                if (focusTarget == null) return;

                // Searches from the focus target for an element whose Focusable is true. If
                // nothing matches, focus stays where it was.
                focusTarget = LayoutHelper.FindChildElement<FrameworkElement>(focusTarget, x => x.Focusable);
                if (focusTarget == null) return;

                focusTarget.Focus();
            };
            popup.PreviewKeyDown += (s, a) =>
            {
                // Other keys pass through untouched.
                if (a.Key != Key.Escape) return;
                popup.IsOpen = false;
                // Marking the Escape press handled in the preview phase keeps the matching KeyDown
                // from reaching other handlers.
                a.Handled = true;
            };
        }
    }
}
