using System;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Pilot.Theme.Tools
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The element itself or its nearest ancestor that the predicate accepts, as a framework
        /// element (null when none does); the walk takes the visual parent, else the logical one,
        /// as VisualElements' LayoutHelper.FindParent does.
        /// </summary>
        public static FrameworkElement FindParent(this DependencyObject element, Predicate<DependencyObject> predicate)
        {
            var current = element;
            while (current != null && !predicate(current))
            {
                current = VisualTreeHelper.GetParent(current) ?? (current as FrameworkElement)?.Parent;
            }

            return current as FrameworkElement;
        }
    }
}
