/*
 * Base for adorners that draw through a single Canvas: subclasses fill the canvas and add it as a
 * visual child, and the base reports it as the only visual child, arranges it at the adorned
 * element's origin, and empties it when the adorner unloads or is cleared.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Welletec.Pilot.DocumentComparer.UI
{
    public abstract class AbstractDiffAdorner : Adorner
    {
        protected readonly Canvas _canvas = new Canvas();

        protected AbstractDiffAdorner(UIElement adornedElement) : base(adornedElement)
        {
            Unloaded += OnUnloaded;
            ClipToBounds = true;
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Unsubscribing first makes the cleanup run only once per subscription.
            Unloaded -= OnUnloaded;
            ClearAdorner();
        }

        public virtual void ClearAdorner()
        {
            _canvas?.Children.Clear();
            RemoveVisualChild(_canvas);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Point adornerOrigin = new Point();
            // Translating the origin from the element to itself leaves (0, 0), so the canvas is
            // laid out at the element's top-left corner at its desired size.
            adornerOrigin = AdornedElement.TranslatePoint(adornerOrigin, AdornedElement);
            _canvas.Arrange(new Rect(adornerOrigin, _canvas.DesiredSize));
            return finalSize;
        }

        /// <summary>
        /// Index 0 is the canvas, and any other index falls through to the base implementation.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                return base.GetVisualChild(index);
            return _canvas;
        }

        protected override int VisualChildrenCount => 1;
    }
}
