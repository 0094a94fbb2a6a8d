/*
 * Declares the attached string property NoItemsText, which defaults to "No items to display" and
 * can be set on any element; this code only stores and reads it, with no behaviour of its own.
 */
using System.Windows;

namespace Welletec.Pilot.Theme.Tools
{
    public class ContextMenuEx
    {
        public static readonly DependencyProperty NoItemsTextProperty =
            DependencyProperty.RegisterAttached("NoItemsText", typeof(string), typeof(ContextMenuEx),
            new PropertyMetadata("No items to display"));

        public static void SetNoItemsText(DependencyObject element, string value)
        {
            element.SetValue(NoItemsTextProperty, value);
        }

        public static string GetNoItemsText(DependencyObject element)
        {
            return (string)element.GetValue(NoItemsTextProperty);
        }
    }
}
