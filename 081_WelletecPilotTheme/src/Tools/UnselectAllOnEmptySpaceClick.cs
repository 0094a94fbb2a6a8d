/*
 * Lets a ListBox react to left and right mouse presses through ListBoxSelector.ValidateClickTarget
 * while the attached Enable property is true. The handlers are attached to the ListBox when Enable
 * becomes true and detached when it becomes false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Welletec.Pilot.Theme.Tools
{
    public class UnselectAllOnEmptySpaceClick
    {
        public static readonly DependencyProperty EnableProperty =
           DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(UnselectAllOnEmptySpaceClick), new PropertyMetadata(false, OnEnableChanged));

        public static void SetEnable(DependencyObject element, bool value)
        {
            element.SetValue(EnableProperty, value);

        }

        public static bool GetEnable(DependencyObject element)
        {
            return (bool)element.GetValue(EnableProperty);
        }

        private static void OnEnableChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast requires the property to be attached to a ListBox, otherwise an
            // InvalidCastException is thrown.
            var listBox = (ListBox) sender;
            if ((bool)e.NewValue)
            {
                // Preview events tunnel from the root, so the handler sees the click before the
                // item under the pointer processes it.
                listBox.PreviewMouseLeftButtonDown += ListBoxPreviewMouseButtonDown;
                listBox.PreviewMouseRightButtonDown += ListBoxPreviewMouseButtonDown;
            }
            else
            {
                // Dependency property callbacks fire only when the value actually changes, so add
                // and remove stay paired and no handler is attached twice.
                listBox.PreviewMouseLeftButtonDown -= ListBoxPreviewMouseButtonDown;
                listBox.PreviewMouseRightButtonDown -= ListBoxPreviewMouseButtonDown;
            }
        }

        private static void ListBoxPreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxSelector.ValidateClickTarget((ListBox)sender, e);
        }
    }
}
