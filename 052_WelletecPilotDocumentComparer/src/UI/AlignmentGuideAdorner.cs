/*
 * Draws two small triangular markers at the left and right edges of the adorned element, at the
 * height given by an AlignmentGuide: green when the guide is anchored, red otherwise. Show
 * converts the guide's offset from scroll viewer coordinates into the element's coordinates and
 * places the markers. Hide only sets the canvas opacity to zero, so the markers stay in the canvas
 * and a later Show simply moves them and makes them visible again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Welletec.Pilot.DocumentComparer.DataStructures;

namespace Welletec.Pilot.DocumentComparer.UI
{
    public class AlignmentGuideAdorner : AbstractDiffAdorner
    {
        /// <summary>
        /// Marker size in device-independent units: 7 wide and 11 tall.
        /// </summary>
        private const double MARKER_WIDTH = 7, MARKER_HEIGHT = 11;

        /// <summary>
        /// Frozen brushes are immutable and shared by every instance.
        /// </summary>
        private static readonly Brush AnchoredBrush = Freeze(new SolidColorBrush(Colors.Green));
        private static readonly Brush LooseBrush = Freeze(new SolidColorBrush(Colors.Red));

        private readonly ScrollViewer _scrollViewer;

        private readonly Polygon _atLeft, _atRight;

        public AlignmentGuideAdorner(UIElement adornedElement, ScrollViewer scrollViewer)
            : base(adornedElement)
        {
            _scrollViewer = scrollViewer;
            // The adorner and its canvas do not take hit tests, so mouse input passes through to
            // the content below.
            IsHitTestVisible = false;
            _atLeft = CreateMarker(pointsRight: true);
            _atRight = CreateMarker(pointsRight: false);
            _canvas.IsHitTestVisible = false;
            _canvas.Opacity = 1;
            _canvas.Children.Add(_atLeft);
            _canvas.Children.Add(_atRight);
            AddVisualChild(_canvas);
        }

        private static Polygon CreateMarker(bool pointsRight)
        {
            const double vOff = MARKER_HEIGHT / 2;

            // The left marker has its flat edge on the left and its tip at (7, 5.5), pointing into
            // the page, and the right marker is its mirror image.
            var points = !pointsRight
                ? new PointCollection { new Point(MARKER_WIDTH, 0), new Point(MARKER_WIDTH, MARKER_HEIGHT), new Point(0, vOff) }
                : new PointCollection { new Point(0, 0), new Point(0, MARKER_HEIGHT), new Point(MARKER_WIDTH, vOff) };
            // Markers start collapsed, so nothing shows until Show places them.
            return new Polygon { Points = points, Fill = AnchoredBrush, IsHitTestVisible = false, Visibility = Visibility.Collapsed };
        }

        // guide == null — скрыть маркеры.
        public void Show(AlignmentGuide guide)
        {
            if (guide == null)
            {
                Hide();
                return;
            }

            // Opacity is restored because an earlier Hide may have set it to 0.
            _canvas.Opacity = 1;
            // This is the marker's top edge, set half a marker above the guide line so the tip
            // sits on it: an offset of 100 gives a top of 94.5.
            var centerY = ToAdornerY(guide.ViewportOffset) - MARKER_HEIGHT / 2;
            var brush = guide.IsAnchored ? AnchoredBrush : LooseBrush;
            // The left marker shows unless the guide is on the Right side, and the right marker
            // shows unless it is on the Left, so any other side value shows both.
            Place(_atLeft, !(guide.Side == GuideSide.Right), 0, centerY, brush);
            // A left edge of width minus 7 makes the right marker touch the element's right edge.
            Place(_atRight, !(guide.Side == GuideSide.Left), AdornedElement.RenderSize.Width - MARKER_WIDTH, centerY, brush);
        }

        private static void Place(Polygon marker, bool visible, double left, double top, Brush fill)
        {
            marker.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (!visible)
                return;
            marker.Fill = fill;
            Canvas.SetLeft(marker, left);
            Canvas.SetTop(marker, top);
        }

        public void Hide()
        {
            // Passing null removes any running opacity animation; otherwise it would override the
            // local value of 0.
            _canvas.BeginAnimation(OpacityProperty, null);
            _canvas.Opacity = 0;
        }

        private double ToAdornerY(double viewportOffset)
        {
            // With no scroll viewer, or when it is the adorned element itself, the offset is
            // already in the element's coordinates.
            if (_scrollViewer == null || ReferenceEquals(_scrollViewer, AdornedElement))
                return viewportOffset;
            try
            {
                var p = _scrollViewer.TranslatePoint(new Point(0, viewportOffset), AdornedElement);
                return p.Y;
            }
            catch (InvalidOperationException)
            {
                // У AdornedElement и _scrollViewer нет общего визуального предка
                return viewportOffset;
            }
        }

        public override void ClearAdorner()
        {
            // Stops opacity animations before the base empties and detaches the canvas.
            _canvas.BeginAnimation(OpacityProperty, null);
            base.ClearAdorner();
        }

        private static T Freeze<T>(T freezable) where T : Freezable
        {
            freezable.Freeze();
            return freezable;
        }
    }
}
