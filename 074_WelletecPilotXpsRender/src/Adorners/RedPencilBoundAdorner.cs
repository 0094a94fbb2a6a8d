/*
 * Puts a RedPencilBoundControl over a document page. The control is given the paginator's page
 * size, and its width and height are bound to the page view's actual size. Its drag,
 * drag-completed and lost-focus events are raised again as DragDelta, PositionComplete and
 * Deselected, with this adorner as the sender. RedrawBound passes a rectangle on to the control's
 * path, and SetFocusBack returns focus to the control.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.XpsRender.Annotations;

namespace Welletec.Pilot.XpsRender.Adorners
{
    internal class RedPencilBoundAdorner : Adorner
    {
        private readonly RedPencilBoundControl _redPencilBoundControl;
        public event EventHandler Deselected;
        public event EventHandler<DragDeltaEventArgs> DragDelta;
        public event EventHandler<DragCompletedEventArgs> PositionComplete;

        public AnnotationContainerWithAttributes Annotation { get; }
        public int MarkupId { get; }

        public RedPencilBoundAdorner(DocumentPageView adornedElement, AnnotationContainerWithAttributes annotation, int markupId
            ,bool canHandleThumbDrag)
            : base(adornedElement)
        {
            // A page without a paginator leaves the control null; afterwards RedrawBound and
            // layout tolerate that, while SetFocusBack would throw.
            if (adornedElement.DocumentPaginator == null)
            {
                return;
            }
            // Annotation and MarkupId are set only after the paginator check; if the constructor
            // returns early they stay null and 0.
            Annotation = annotation;
            MarkupId = markupId;
            // The control gets the page size from the paginator for the view's PageNumber, while
            // the bindings below make its Width and Height follow the view's rendered size.
            var pageSize = adornedElement.DocumentPaginator.GetPage(adornedElement.PageNumber).Size;
            _redPencilBoundControl = new RedPencilBoundControl(pageSize,canHandleThumbDrag);
            _redPencilBoundControl.DragDelta += OnRedPencilBoundControlDragDelta;
            _redPencilBoundControl.PositioningComplete += OnRedPencilBoundControlPositioningComplete;
            _redPencilBoundControl.LostFocus += RedPencilBoundControlOnLostFocus;

            // Adding the control as a visual child goes with VisualChildrenCount and
            // GetVisualChild, so that WPF renders and hit-tests it.
            AddVisualChild(_redPencilBoundControl);
            var widthBinding = new Binding("ActualWidth") { Source = adornedElement };
            _redPencilBoundControl.SetBinding(WidthProperty, widthBinding);
            var heightBinding = new Binding("ActualHeight") { Source = adornedElement };
            _redPencilBoundControl.SetBinding(HeightProperty, heightBinding);
        }

        /// <summary>
        /// The control losing focus is reported as Deselected; nothing is raised when no handler is
        /// attached.
        /// </summary>
        private void RedPencilBoundControlOnLostFocus(object sender, RoutedEventArgs routedEventArgs)
        {
            if (Deselected != null)
            {
                Deselected(this, EventArgs.Empty);
            }
        }

        public void SetFocusBack()
        {
            _redPencilBoundControl.SetFocusBack();
        }

        public void RedrawBound(Rect resizedRect)
        {
            _redPencilBoundControl?.RedrawPath(resizedRect);
        }

        public int PageNumber
        {
            get
            {
                var view = AdornedElement as DocumentPageView;
                return view?.PageNumber ?? 0;
            }
        }

        private void OnRedPencilBoundControlPositioningComplete(object sender, DragCompletedEventArgs e)
        {
            PositionComplete?.Invoke(this, e);
        }

        private void OnRedPencilBoundControlDragDelta(object sender, DragDeltaEventArgs e)
        {
            DragDelta?.Invoke(this, e);
        }

        /// <summary>
        /// Translating the origin into the adorned element's own coordinates gives (0,0). The
        /// control is therefore arranged at the page's top-left corner with its desired size, which
        /// the bindings tie to the page's actual size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Point point = new Point();
            point = AdornedElement.TranslatePoint(point, AdornedElement);
            _redPencilBoundControl?.Arrange(new Rect(point, _redPencilBoundControl.DesiredSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return index == 0 ? _redPencilBoundControl : base.GetVisualChild(index);
        }

        /// <summary>
        /// No child is reported when the constructor returned early, so GetVisualChild is not asked
        /// for index 0 in that case.
        /// </summary>
        protected override int VisualChildrenCount => _redPencilBoundControl != null ? 1 : 0;
    }
}
