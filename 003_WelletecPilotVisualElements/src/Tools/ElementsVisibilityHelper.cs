using System.Windows;
using System.Windows.Data;

namespace Welletec.Pilot.VisualElements.Tools
{
    /// <summary>
    /// The converter an element's visibility is given through (026's MainView sets it on its error
    /// and attention panels, beside their Visibility bindings).
    /// </summary>
    public static class ElementsVisibilityHelper
    {
        public static readonly DependencyProperty VisibilityConverterProperty =
            DependencyProperty.RegisterAttached("VisibilityConverter", typeof(IValueConverter), typeof(ElementsVisibilityHelper), new PropertyMetadata(null));

        public static void SetVisibilityConverter(DependencyObject element, IValueConverter value)
        {
            element.SetValue(VisibilityConverterProperty, value);
        }

        public static IValueConverter GetVisibilityConverter(DependencyObject element)
        {
            return (IValueConverter)element.GetValue(VisibilityConverterProperty);
        }
    }
}
