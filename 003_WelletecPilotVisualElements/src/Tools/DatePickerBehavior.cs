/*
 * Registers an attached IsReadOnly flag, false by default, with get and set accessors; no change
 * callback is registered, so nothing in this class reacts when it is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class DatePickerBehavior
    {
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.RegisterAttached("IsReadOnly", typeof(bool), typeof(DatePickerBehavior),new PropertyMetadata(false));

        public static bool GetIsReadOnly(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsReadOnlyProperty);
        }
        public static void SetIsReadOnly(DependencyObject obj, bool value)
        {
            obj.SetValue(IsReadOnlyProperty,value);
        }
    }
}
