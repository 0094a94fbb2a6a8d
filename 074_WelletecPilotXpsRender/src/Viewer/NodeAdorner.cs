/*
 * Draws a one-pixel red rectangle over a rendered document page to mark a node, scaling the node's
 * page coordinates to the page view's current on-screen width.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class NodeAdorner : Adorner
    {
        private readonly NodePoint _nodePoint;
        private readonly UIElement _adornerElement;
        private readonly Size _pageSize;

        public NodeAdorner(DocumentPageView adornedElement, NodePoint nodePoint)
            : base(adornedElement)
        {
            _adornerElement = adornedElement;
            _nodePoint = nodePoint;
            // The page size is captured once, for the page the view shows when the adorner is
            // created.
            _pageSize = adornedElement.DocumentPaginator.GetPage(adornedElement.PageNumber).Size;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // One factor scales both axes: an 800-wide page shown 400 wide gives 0.5, so a node at
            // (100,200) sized 50x20 draws at (50,100) sized 25x10.
            var widthRatio = _adornerElement.RenderSize.Width / _pageSize.Width;
            var x = _nodePoint.X * widthRatio;
            var y = _nodePoint.Y * widthRatio;
            var height = _nodePoint.Height * widthRatio;
            var width = _nodePoint.Width * widthRatio;
            var markedRectangle = new Rect(x, y, width, height);
            drawingContext.DrawRectangle(null, new Pen(Brushes.Red, 1), markedRectangle);
        }
    }
}
