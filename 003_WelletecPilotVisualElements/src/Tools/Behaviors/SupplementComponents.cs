/*
 * Declares two attached properties, a placeholder DataTemplate and a text string, that describe
 * what to show when there is no data. Only storage is defined: no change callback is registered,
 * so setting either value does nothing by itself.
 */
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools.Behaviors
{
    public class SupplementComponents
    {
        /// <summary>
        /// Default is null. The template accessors accept any DependencyObject, while the text
        /// accessors require a UIElement.
        /// </summary>
        public static readonly DependencyProperty NoDataPlaceholderTemplateProperty =
            DependencyProperty.RegisterAttached("NoDataPlaceholderTemplate", typeof (DataTemplate), typeof (SupplementComponents), new PropertyMetadata(default(object)));
        
        
        /// <summary>
        /// Registered without metadata, so the default is null.
        /// </summary>
        public static readonly DependencyProperty NoDataTextProperty = 
            DependencyProperty.RegisterAttached("NoDataText", typeof(string), typeof(SupplementComponents));

        public static void SetNoDataPlaceholderTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(NoDataPlaceholderTemplateProperty, value);
        }

        public static DataTemplate GetNoDataPlaceholderTemplate(DependencyObject obj)
        {
            return (DataTemplate) obj.GetValue(NoDataPlaceholderTemplateProperty);
        }

        public static void SetNoDataText(UIElement element, string value)
        {
            element.SetValue(NoDataTextProperty, value);
        }

        public static string GetNoDataText(UIElement element)
        {
            return (string) element.GetValue(NoDataTextProperty);
        }
    }
}
