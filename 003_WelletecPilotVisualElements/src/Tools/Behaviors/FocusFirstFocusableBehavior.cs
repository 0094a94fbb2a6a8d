/*
 * Focuses the first visible, focusable element found by FindChild under a FrameworkElement at the
 * moment its attached Enabled property changes to true.
 */
using System.Windows;
using Welletec.Pilot.Theme.Tools;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class FocusFirstFocusableBehavior
    {
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(FocusFirstFocusableBehavior), new PropertyMetadata(false, OnEnabledChanged));

        public static void SetEnabled(DependencyObject element, bool value)
        {
            element.SetValue(EnabledProperty, value);
        }

        public static bool GetEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(EnabledProperty);
        }

        private static void OnEnabledChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // A change to false, or anything other than a bool true, does nothing; switching back
            // to true searches and focuses again.
            if (e.NewValue as bool? != true)
            {
                return;
            }

            var firstFocusableChild = element.FindChild(x => x != null &&
                                                             x.IsVisible &&
                                                             x.Focusable);
            // The search runs once, inside the property-change callback. Nothing is retried later,
            // and if no match comes back, focus does not change.
            firstFocusableChild?.Focus();
        }
    }
}
