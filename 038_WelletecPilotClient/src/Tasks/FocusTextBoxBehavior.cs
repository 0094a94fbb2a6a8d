/*
 * Attached IsEditMode property that gives keyboard focus to a TextBox whenever the property
 * changes to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Welletec.Pilot.Client.Tasks
{
    public static class FocusTextBoxBehavior
    {
        /// <summary>
        /// Defaults to false, so the first set to true counts as a change and fires the callback.
        /// </summary>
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

        /// <summary>
        /// Fires only on value changes, so setting true twice does not refocus, and false leaves
        /// focus alone. Changing the value on anything but a TextBox throws NotSupportedException.
        /// </summary>
        private static void OnIsEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = d as TextBox;
            if (textBox == null)
                throw new NotSupportedException();

            if ((bool)e.NewValue)
            {
                textBox.Focus();
            }
        }
    }
}
