/*
 * Attached property that makes a Button close or hide another element when clicked. Setting
 * CollapseTarget hooks the button's Click, and each click with no Command bound closes a Popup
 * target or collapses any other FrameworkElement target.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Welletec.Pilot.Theme.Tools
{
    public static class ButtonBehavior
    {
        public static readonly DependencyProperty CollapseTargetProperty =
            DependencyProperty.RegisterAttached("CollapseTarget", typeof(FrameworkElement), typeof(ButtonBehavior),
            new PropertyMetadata(null, OnCollapseTargetChanged));

        public static void SetCollapseTarget(DependencyObject element, FrameworkElement value)
        {
            element.SetValue(CollapseTargetProperty, value);
        }

        public static FrameworkElement GetCollapseTarget(DependencyObject element)
        {
            return (FrameworkElement)element.GetValue(CollapseTargetProperty);
        }

        private static void OnCollapseTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast means the property may only be set on a Button; any other element throws
            // InvalidCastException.
            var button = (Button)d;
            // The click handler captures this value, so it acts on the target that was set at that
            // moment.
            var target = e.NewValue;
            if (target != null)
            {
                button.Click += (o, a) =>
                    {
                        // Hiding happens only when the button has no Command; when one is set,
                        // this handler does nothing on click.
                        if (button.Command == null)
                        {
                            Hide(target);
                        }
                    };
            }
        }

        private static void Hide(object target)
        {
            // Popup is checked first because it is itself a FrameworkElement; it is closed through
            // IsOpen instead of being collapsed.
            var popup = target as Popup;
            if (popup != null)
            {
                popup.IsOpen = false;
                return;
            }
            var element = target as FrameworkElement;
            if (element != null)
            {
                element.Visibility = Visibility.Collapsed;
            }
        }
    }
}
