/*
 * Shows an AreaCompareControl over a DocumentPageView as an adorner. The constructor gives the
 * control the page view and, when the control has a visual, makes that visual the adorner's one
 * visual child. Arrangement then places it at the page's top-left corner at the control's desired
 * size.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Compare {
    internal class AreaCompareAdorner : Adorner {
        public readonly AreaCompareControl Control;

        public AreaCompareAdorner(DocumentPageView pageView, AreaCompareControl control) : base(pageView) {
            Control = control;
            Control.SetPageView(pageView);
            if (Control.Visual != null) {
                AddVisualChild(Control.Visual);
            }
        }

        internal void RemoveVisualChild() {
            RemoveVisualChild(Control.Visual);
        }

        protected override Size ArrangeOverride(Size finalSize) {
            Point point;
            point = default(Point);
            // Translating the zero point from the element to itself leaves it at (0, 0), which is
            // the element's own origin.
            point = base.AdornedElement.TranslatePoint(point, base.AdornedElement);
            Control.Arrange(new Rect(point, Control.DesiredSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index) {
            if (index != 0) {
                return base.GetVisualChild(index);
            }

            return Control.Visual;
        }

        protected override int VisualChildrenCount => 1;
    }
}
