/*
 * Places one Camera360Point over an XPS page view as the adorner for a single annotation. The
 * constructor builds the point at the page's paginated size. It forwards the point's Selected and
 * Changed to the listener keyed by annotation id, and makes the point read-only unless the
 * annotation is the user's own. It also subscribes the point to camera updates and binds its size
 * to the page view's rendered size. Layout puts the point at the page origin as the adorner's only
 * own visual child.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.Camera360
{
    internal class Camera360Adorner : XpsAnnotationAdorner
    {
        private readonly Camera360Point _annotationPoint;

        public Guid Id { get; private set; }

        public Camera360Adorner(DocumentPageView adornedElement, XpsAnnotation annotation, IAdornerListener adornerListener,
            ICameraPositionObservable cameraPositionObservable, ICamera360PointCommands commands, bool isMine, Point360Parameters parameters = null)
            : base(adornedElement, annotation)
        {
            // The size comes from the paginator for the shown page number; it is the page's
            // logical size, while the rendered size is bound below.
            var pageSize = adornedElement.DocumentPaginator.GetPage(adornedElement.PageNumber).Size;
            _annotationPoint = new Camera360Point(annotation, pageSize, commands, parameters);
            // The listener receives the annotation's Guid, not the point, so it identifies points
            // by id.
            _annotationPoint.Selected += (sender, args) => adornerListener.OnSelected(annotation.AnnotationId);
            _annotationPoint.Changed += (sender, args) => adornerListener.OnChanged(annotation.AnnotationId);
            // A right-click raises Selected the same way a click does, but unlike a click it does
            // not set IsSelected on the point.
            _annotationPoint.ContextMenuOpening += OnContextMenuOpening;
            // When isMine is false, the point ignores drag moves and never writes a position back
            // to the annotation.
            _annotationPoint.IsReadOnly = !isMine;
            // The point then gets camera angle and field-of-view updates, and acts on them only
            // while it is selected.
            cameraPositionObservable.Subscribe(_annotationPoint);
            InitParametersFromAnnotation(annotation);

            var widthBinding = new Binding("ActualWidth") { Source = adornedElement };
            _annotationPoint.SetBinding(WidthProperty, widthBinding);
            var heightBinding = new Binding("ActualHeight") { Source = adornedElement };
            _annotationPoint.SetBinding(HeightProperty, heightBinding);
            // Registering the point as a visual child is what lets GetVisualChild return it at
            // index 0.
            AddVisualChild(_annotationPoint);
        }
        public Camera360Point Camera360Point => _annotationPoint;

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            (sender as Camera360Point)?.Selected.Invoke(sender, e);
        }

        /// <summary>
        /// The check skips the write, and with it a PropertyChanged notification, when the state is
        /// already the requested one.
        /// </summary>
        public void SetSelected(bool isSelected)
        {
            if (_annotationPoint.IsSelected != isSelected)
                _annotationPoint.IsSelected = isSelected;
        }

        public void SetAngleFromOrigin(double angle)
        {
            _annotationPoint.AngleFromOrigin = angle;
        }

        public void SetPointColor(UserStateColorNames color)
        {
            // A new brush is created on each call from the color that GetColor maps the state to.
            _annotationPoint.PointColor = new SolidColorBrush(PanoramaRemarkViewModelBase.GetColor(color));
        }

        private void InitParametersFromAnnotation(XpsAnnotation annotation)
        {
            _annotationPoint.X = annotation.PositionX;
            _annotationPoint.Y = annotation.PositionY;
            Id = annotation.AnnotationId;

        }

        /// <summary>
        /// The point is arranged at its own desired size at the translated origin, and finalSize is
        /// returned unchanged.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var startPoint = new Point();
            startPoint = AdornedElement.TranslatePoint(startPoint, AdornedElement);

            _annotationPoint.Arrange(new Rect(startPoint, _annotationPoint.DesiredSize));


            return finalSize;
        }

        /// <summary>
        /// Index 0 is the point; any other index is left to the base class.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
                return _annotationPoint;

            return base.GetVisualChild(index);
        }
    }
}
