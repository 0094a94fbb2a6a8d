using System;
using System.Windows;

namespace Welletec.Pilot.VisualElements.Tools
{
    public static partial class LayoutHelper
    {
        /// <summary>
        /// Whether the element shows inside the container's bounds: wholly when fullyVisible,
        /// else in part. An element that is hidden, or not below the container, is not visible.
        /// </summary>
        public static bool IsUserVisible(FrameworkElement element, DependencyObject container, bool fullyVisible)
        {
            if (element == null || !element.IsVisible || !(container is FrameworkElement frame))
                return false;

            Rect bounds;
            try
            {
                bounds = element.TransformToVisual(frame).TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            var visibleArea = new Rect(0, 0, frame.ActualWidth, frame.ActualHeight);
            return fullyVisible
                ? visibleArea.Contains(bounds.TopLeft) && visibleArea.Contains(bounds.BottomRight)
                : visibleArea.IntersectsWith(bounds);
        }
    }
}
