/*
 * Hosts a CompareCrossControl as the single visual child of an adorner on a page view and arranges
 * it at the page view's origin with its desired size.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.Compare
{
    public class CompareCrossAdorner : Adorner
    {
        public readonly CompareCrossControl Control;

        public CompareCrossAdorner(DocumentPageView pageView, CompareCrossControl control) : base(pageView)
        {
            Control = control;
            // The control's visual is added as a visual child, so GetVisualChild and
            // VisualChildrenCount report exactly that one child.
            AddVisualChild(Control.Visual);
        }

        internal void RemoveVisualChild()
        {
            // Lets the owner detach the control's visual before the adorner is discarded.
            RemoveVisualChild(Control.Visual);
        }  

        protected override Size ArrangeOverride(Size finalSize)
        {
            var pos = new Point();
            pos = AdornedElement.TranslatePoint(pos, AdornedElement);
            Control.Arrange(new Rect(pos, Control.DesiredSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return index == 0 ? Control.Visual : base.GetVisualChild(index);
        }

        protected override int VisualChildrenCount => 1;
    }
}
