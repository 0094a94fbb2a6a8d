/*
 * Attached properties that close the enclosing Window from markup. Setting CloseResult on a Button
 * hooks its Click, and each click finds the ancestor Window with FindParent and calls
 * CloseWithResult. Changing CloseTrigger on any FrameworkElement does the same at once, without a
 * click. Both pass true only when the stored value is true; false and null both pass false.
 */
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.VisualElements.Controls.Windows
{
    public class CloseButtonBehavior
    {
        public static readonly DependencyProperty CloseTriggerProperty = DependencyProperty.RegisterAttached(
            "CloseTrigger", typeof (bool?), typeof (CloseButtonBehavior), new PropertyMetadata(null, CloseTriggerSet));

        public static void SetCloseResult(UIElement element, bool? value)
        {
            element.SetValue(CloseResultProperty, value);
        }

        public static bool? GetCloseResult(UIElement element)
        {
            return (bool?) element.GetValue(CloseResultProperty);
        }

        public static void SetCloseTrigger(UIElement element, bool? value)
        {
            element.SetValue(CloseTriggerProperty, value);
        }

        public static bool? GetCloseTrigger(UIElement element)
        {
            return (bool?) element.GetValue(CloseTriggerProperty);
        }

        public static readonly DependencyProperty CloseResultProperty =
            DependencyProperty.RegisterAttached("CloseResult", typeof (bool?), typeof (CloseButtonBehavior),
                new PropertyMetadata(null, CloseResultChanged));

        private static void CloseResultChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var element = sender as Button;
            if (element == null)
            {
                return;
            }
            // Removing before adding keeps exactly one Click handler, however many times
            // CloseResult changes. Targets that are not Buttons are ignored.
            element.Click -= ButtonClick;
            element.Click += ButtonClick;
        }

        private static void ButtonClick(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // The value is read at click time, so a change made after the handler was hooked still
            // takes effect.
            var result = (bool?) element.GetValue(CloseResultProperty);
            var parent = element.FindParent<Window>();
            parent.CloseWithResult(result == true);
        }

        /// <summary>
        /// Runs on every change of CloseTrigger, including a change to false or null, and each
        /// change closes the window. A sender that is not a FrameworkElement throws
        /// InvalidCastException at the cast.
        /// </summary>
        private static void CloseTriggerSet(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement) sender;
            var result = (bool?)element.GetValue(CloseTriggerProperty);
            var parent = element.FindParent<Window>();
            parent.CloseWithResult(result == true);
        }
    }
}
