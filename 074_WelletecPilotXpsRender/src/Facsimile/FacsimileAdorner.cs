/*
 * Hosts a FacsimileControl over a document page view and passes the control's change notifications
 * on through OnFacsimileChanged. The constructor reads the page size from the view's paginator and
 * creates the control with the facsimile and the edit flag. It then binds the control's Width and
 * Height to the view's actual size, so the control resizes as the page is zoomed. ArrangeOverride
 * places the control at the adorner's origin, and the visual-child overrides report it only once
 * it exists.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.XpsRender.Controls;

namespace Welletec.Pilot.XpsRender.Facsimile
{
    public class FacsimileAdorner : Adorner
    {
        private readonly FacsimileControl _facsimileControl;
        public event System.EventHandler<FacsimileChangedEventArgs> OnFacsimileChanged;

        public FacsimileAdorner(System.Windows.Controls.Primitives.DocumentPageView adornedElement, Facsimile facsimile, bool canUserEdit)
            : base(adornedElement)
        {
            Size size;
            // Without a paginator the constructor returns before creating the control, which
            // leaves _facsimileControl null and VisualChildrenCount at 0.
            if (adornedElement != null && adornedElement.DocumentPaginator != null)
            {
                // The size comes from the paginator's page for the view's PageNumber, so the
                // control gets the document's own page dimensions, while its element size follows
                // the bindings below.
                size = adornedElement.DocumentPaginator.GetPage(adornedElement.PageNumber).Size;
            }
            else
            {
                return;
            }

            _facsimileControl = new FacsimileControl(size, facsimile, canUserEdit);
            _facsimileControl.FacsimileChaged += FacsimileControlOnFacsimileChaged;

            // Registering the control as a visual child puts it in the adorner's visual tree so it
            // renders and receives input; GetVisualChild and VisualChildrenCount then expose it.
            AddVisualChild(_facsimileControl);
            // Binding to ActualWidth and ActualHeight rather than Width and Height follows the
            // rendered page size, which changes with zoom.
            var widthBinding = new Binding("ActualWidth")
                {
                    Source = adornedElement
                };
            _facsimileControl.SetBinding(FrameworkElement.WidthProperty, widthBinding);

            var heightBinding = new Binding("ActualHeight")
                {
                    Source = adornedElement
                };
            _facsimileControl.SetBinding(FrameworkElement.HeightProperty, heightBinding);
        }

        private void FacsimileControlOnFacsimileChaged(object sender, FacsimileChangedEventArgs facsimileChangedEventArgs)
        {
            // The event is forwarded with the control as sender, not the adorner.
            if (OnFacsimileChanged != null)
            {
                OnFacsimileChanged(sender, facsimileChangedEventArgs);
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var point = new Point();
            // Translating the origin to the same element gives (0,0), so the control is arranged
            // at the adorner's top-left.
            point = AdornedElement.TranslatePoint(point, AdornedElement);

            if (_facsimileControl == null)
                return finalSize;

            _facsimileControl.Arrange(new Rect(point,
                                    _facsimileControl.DesiredSize));

            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
                return _facsimileControl;
            return base.GetVisualChild(index);
        }

        protected override int VisualChildrenCount
        {
            get { return _facsimileControl != null ? 1 : 0; }
        }
    }
}
