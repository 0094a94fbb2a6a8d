/*
 * Draws a 1-pixel blue outline over the adorned element's full render size, anchored at its
 * top-left corner; it keeps no state and has no child visuals.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Adorners
{
    internal class PageBorderAdorner : Adorner
    {
        public PageBorderAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            const double leftTop = 0;
            var pen = new Pen(new SolidColorBrush(Colors.Blue), 1.0);
            drawingContext.DrawRectangle(null, pen, new Rect(new Point(leftTop, leftTop), AdornedElement.RenderSize));
        }
    }
}
