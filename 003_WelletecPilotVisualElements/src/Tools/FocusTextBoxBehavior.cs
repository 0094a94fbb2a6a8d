 /*
  * Lets a binding focus a TextBox through the attached IsEditMode flag. When the value changes to
  * true, the change callback calls Focus on that TextBox.
  */
 using System;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static class FocusTextBoxBehavior
    {
        public static readonly DependencyProperty IsEditModeProperty =
            DependencyProperty.RegisterAttached("IsEditMode", typeof(bool), typeof(FocusTextBoxBehavior), new PropertyMetadata(false, OnIsEditModeChanged));

        public static bool GetIsEditMode(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEditModeProperty);
        }

        public static void SetIsEditMode(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEditModeProperty, value);
        }

        private static void OnIsEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = d as TextBox;
            // Setting the property on anything other than a TextBox throws, even when the value is
            // false.
            if (textBox == null)
                throw new NotSupportedException();
            // Only a change to true moves focus. Setting true when the value is already true
            // raises no change, so the value must return to false before it can refocus.
            if((bool)e.NewValue)
                textBox.Focus();
        }
    }
}
