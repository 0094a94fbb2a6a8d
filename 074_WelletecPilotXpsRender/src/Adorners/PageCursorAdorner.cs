/*
 * Draws a custom cursor image over a document page view and moves it with the mouse. The
 * constructor subscribes to the page view's mouse enter, leave and move events. It puts an image
 * that ignores hit testing on a canvas, and that canvas is the adorner's visual child. Entering
 * the page shows the image, leaving collapses it, and moving repositions it on the canvas. Show
 * and Hide toggle the whole adorner, and Show also swaps the icon. OnRender sizes the canvas to
 * the adorned element so canvas coordinates line up with the page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Welletec.Pilot.VisualElements.Tools;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Adorners
{
    internal class PageCursorAdorner : Adorner
    {
        private readonly Image _cursorImg = new Image();
        private readonly Canvas _canvas = new Canvas();

        public PageCursorAdorner(UIElement adornedElement) : base(adornedElement)
        {
            var pageView = adornedElement as DocumentPageView;

            // If the element is not a DocumentPageView or has no paginator, no mouse handlers are
            // attached, no icon is loaded and the canvas is not added as a visual child.
            if (pageView == null || pageView.DocumentPaginator == null)
            {
                return;
            }

            pageView.MouseMove += DocumentPageViewOnMouseMove;
            pageView.MouseLeave += DocumentPageViewOnMouseLeave;
            pageView.MouseEnter += DocumentPageViewOnMouseEnter;


            byte[] iconByteArr = XpsImageUtils.LoadIcon("notes_point.svg");
            _cursorImg.Source = ByteImageConverter.Convert(iconByteArr);
            // Hit testing is turned off on both the image and the canvas, so mouse input passes
            // through to the page view underneath and keeps raising the handlers above.
            _cursorImg.IsHitTestVisible = false;
            // The image starts collapsed, and only MouseEnter makes it visible.
            _cursorImg.Visibility = Visibility.Collapsed;

            _canvas.IsHitTestVisible = false;
            _canvas.Children.Add(_cursorImg);

            AddVisualChild(_canvas);
        }

        /// <summary>
        /// Replaces the icon and makes the adorner visible; the image inside still follows the
        /// enter and leave visibility set by the mouse handlers.
        /// </summary>
        internal void Show(string icon)
        {
            LoadIcon(icon);
            Visibility = Visibility.Visible;
        }

        internal void Hide()
        {
            Visibility = Visibility.Collapsed;
        }

        private void LoadIcon(string icon)
        {
            byte[] iconByteArr = XpsImageUtils.LoadIcon(icon);
            _cursorImg.Source = ByteImageConverter.Convert(iconByteArr);
        }

        private void DocumentPageViewOnMouseEnter(object sender, MouseEventArgs mouseEventArgs)
        {
            _cursorImg.Visibility = Visibility.Visible;
        }

        private void DocumentPageViewOnMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            _cursorImg.Visibility = Visibility.Collapsed;
        }

        private void DocumentPageViewOnMouseMove(object sender, MouseEventArgs e)
        {
            // The position is relative to the adorner, whose canvas is arranged at its origin, so
            // it can be used directly as canvas coordinates.
            Point position = e.GetPosition(this);
            double offsetLeft = position.X;
            double offsetTop = position.Y;

            // The image is shifted right and down by a third of the system cursor size so it sits
            // beside the pointer; with a 32x32 cursor the shift is about 10.7 pixels each way.
            Canvas.SetLeft(_cursorImg, offsetLeft + SystemParameters.CursorWidth / 3.0);
            Canvas.SetTop(_cursorImg, offsetTop + SystemParameters.CursorHeight / 3.0);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var point = new Point();
            // Translating the origin of the adorned element to itself gives (0,0), so the canvas
            // is arranged at the adorner's top-left with its desired size.
            point = AdornedElement.TranslatePoint(point, AdornedElement);

            _canvas.Arrange(new Rect(point, _canvas.DesiredSize));

            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Nothing is drawn here; the canvas is only resized to the adorned element's current
            // render size each time the adorner renders.
            _canvas.Width = AdornedElement.RenderSize.Width;
            _canvas.Height = AdornedElement.RenderSize.Height;
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
                return _canvas;
            return base.GetVisualChild(index);
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }
    }
}
