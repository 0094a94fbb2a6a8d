/*
 * Attached bool property that checks a ToggleButton when it becomes true; it never unchecks
 * anything, and it does nothing on other element types.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Welletec.Pilot.XpsRender.Annotations
{
    public class AutoExpandBehavior
    {
        /// <summary>
        /// Defaults to false, so the callback first runs only when a binding or setter turns it
        /// true.
        /// </summary>
        public static readonly DependencyProperty TriggerProperty =
            DependencyProperty.RegisterAttached("Trigger", typeof(bool), typeof(AutoExpandBehavior), new PropertyMetadata(false, PropertyChangedCallback));

        public static void SetTrigger(DependencyObject element, bool value)
        {
            element.SetValue(TriggerProperty, value);
        }

        public static bool GetTrigger(DependencyObject element)
        {
            return (bool)element.GetValue(TriggerProperty);
        }

        private static void PropertyChangedCallback(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            var toggle = element as ToggleButton;
            if (toggle == null) return;

            // WPF raises this callback only when the value changes, so the trigger must drop back
            // to false and rise again to re-check a button the user unchecked.
            if (e.NewValue is bool value && value)
            {
                toggle.IsChecked = true;
            }
        }
    }
}
