/*
 * Defines an attached int property, defaulting to 0, that stores a page number on any
 * DependencyObject; the viewer writes it when a page loads and reads it on mouse move.
 */
using System.Windows;

namespace Welletec.Pilot.XpsRender.Viewer
{
    internal static class PageNumberHolder
    {
        public static void SetPageNumber(DependencyObject element, int value)
        {
            element.SetValue(PageNumberProperty, value);
        }

        public static int GetPageNumber(DependencyObject element)
        {
            return (int)element.GetValue(PageNumberProperty);
        }

        public static readonly DependencyProperty PageNumberProperty =
            DependencyProperty.RegisterAttached(
                "PageNumber",
                typeof(int),
                typeof(PageNumberHolder), 
                new PropertyMetadata(default(int)));
    }
}
