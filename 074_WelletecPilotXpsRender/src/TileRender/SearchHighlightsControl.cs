/*
 * Draws search hits for one page as translucent filled polygons on a canvas, and outlines the
 * currently selected search match on top of them. All three dependency properties feed one Update
 * method that rebuilds every child. A Highlights change always redraws. A Selection change redraws
 * only when the old or new selection is on this page. A zoom correction change redraws only when a
 * search-match selection is here, because only the outline thickness depends on zoom. Quad points
 * are converted through DpiHelper before drawing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Theme.Tools;
using Welletec.Pilot.VisualElements.Tools;
using PathFigure = System.Windows.Media.PathFigure;

namespace Welletec.Pilot.XpsRender.TileRender
{
    internal class SearchHighlightsControl : Canvas
    {
        /// <summary>
        /// Base outline width, computed from Dpi.X, which OutlineThickness then scales by the zoom
        /// correction.
        /// </summary>
        private static readonly double OutlineWidth = 192d / Dpi.X;
        /// <summary>
        /// Freezing lets these static brushes be shared by every instance and used across threads.
        /// </summary>
        public static readonly SolidColorBrush HighlightBrush = CreateFrozenBrush(Color.FromArgb(96, 255, 106, 0));
        private static readonly SolidColorBrush SelectedOutlineBrush = CreateFrozenBrush(Color.FromRgb(194, 65, 12));
        private readonly int _pageIndex;

        public SearchHighlightsControl(int pageIndex)
        {
            _pageIndex = pageIndex;
            // With hit testing off, mouse input passes through to elements beneath the overlay.
            IsHitTestVisible = false;
        }

        public IReadOnlyDictionary<int, Quad2D[]> Highlights
        {
            get { return (IReadOnlyDictionary<int, Quad2D[]>) GetValue(HighlightsProperty); }
            set { SetValue(HighlightsProperty, value); }
        }

        public Selection Selection
        {
            get { return (Selection) GetValue(SelectionProperty); }
            set { SetValue(SelectionProperty, value); }
        }

        public ScaleTransform ZoomCorrection
        {
            get { return (ScaleTransform) GetValue(ZoomCorrectionProperty); }
            set { SetValue(ZoomCorrectionProperty, value); }
        }

        public static readonly DependencyProperty HighlightsProperty = DependencyProperty.Register(
            nameof(Highlights), 
            typeof(IReadOnlyDictionary<int, Quad2D[]>), 
            typeof(SearchHighlightsControl), 
            new PropertyMetadata(null, OnHighlightsChanged));

        public static readonly DependencyProperty SelectionProperty = DependencyProperty.Register(
            nameof(Selection),
            typeof(Selection),
            typeof(SearchHighlightsControl),
            new PropertyMetadata(null, OnSelectionChanged));

        public static readonly DependencyProperty ZoomCorrectionProperty = DependencyProperty.Register(
            nameof(ZoomCorrection),
            typeof(ScaleTransform),
            typeof(SearchHighlightsControl),
            new PropertyMetadata(null, OnZoomCorrectionChanged));

        /// <summary>
        /// With no zoom correction the factor is 1. Only ScaleX is used, so a non-uniform scale
        /// sets thickness by its horizontal factor.
        /// </summary>
        private double OutlineThickness => OutlineWidth * (ZoomCorrection?.ScaleX ?? 1.0);

        private static void OnHighlightsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SearchHighlightsControl)d).Update();
        }

        private static void OnSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SearchHighlightsControl)d;
            // Checking both values clears the outline when the selection leaves this page and
            // draws it when the selection arrives.
            if (control.IsOnThisPage(e.OldValue) ||
                control.IsOnThisPage(e.NewValue))
            {
                control.Update();
            }
        }

        private static void OnZoomCorrectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SearchHighlightsControl)d;
            // IsOnThisPage returns false for null, so short-circuiting keeps IsSearchMatch from
            // being read on a null Selection.
            if (control.IsOnThisPage(control.Selection) && control.Selection.IsSearchMatch)
            {
                control.Update();
            }
        }

        private bool IsOnThisPage(object selection)
        {
            var s = selection as Selection;
            return s != null && s.PageIndex == _pageIndex;
        }

        private void Update()
        {
            // Rebuilding from scratch on every change leaves no stale shapes behind.
            Children.Clear();

            // A null dictionary or no entry for this page yields an empty array rather than null.
            var matchingPageQuads = Highlights != null && Highlights.TryGetValue(_pageIndex, out var value)
                ? value
                : new Quad2D[0];

            var selectedMatchQuads = Selection != null && Selection.IsSearchMatch && Selection.PageIndex == _pageIndex
                ? Selection.Quads
                : new Quad2D[0];

            // Union drops duplicates by Quad2D's default equality. The selected match is therefore
            // filled even if it is absent from Highlights, and filled once if it is present.
            foreach (var quad in matchingPageQuads.Union<Quad2D>(selectedMatchQuads))
            {
                var poly = CreatePolygon(quad, false);

                Children.Add(poly);
            }

            // Outlines are added after all fills, so the canvas draws them on top.
            foreach (var quad in selectedMatchQuads)
            {
                var poly = CreatePolygon(quad, true);

                Children.Add(poly);
            }
        }

        private Path CreatePolygon(Quad2D quad, bool isOutline)
        {
            var a = ConvertPoint(quad.Ll);
            var b = ConvertPoint(quad.Ul);
            var c = ConvertPoint(quad.Ur);
            var d = ConvertPoint(quad.Lr);

            // Each corner is pushed outward by half the thickness along the quad's own edge
            // directions, so the centered stroke lies just outside the fill even on rotated quads.
            // Here x runs from Ul to Ur and y from Ul to Ll. For example, with thickness 2 on an
            // axis-aligned quad, every corner moves 1 unit away from the centre on both axes.
            if (isOutline)
            {
                var halfWidth = OutlineThickness / 2.0;
                var x = Normalize(c - b) * halfWidth;
                var y = Normalize(a - b) * halfWidth;

                a = a - x + y;
                b = b - x - y;
                c = c + x - y;
                d = d + x + y;
            }

            var figure = new PathFigure
            {
                StartPoint = a,
                IsClosed = true,
                IsFilled = !isOutline
            };

            figure.Segments.Add(new LineSegment {Point = b});
            figure.Segments.Add(new LineSegment {Point = c});
            figure.Segments.Add(new LineSegment {Point = d});

            var geometry = new PathGeometry {FillRule = FillRule.Nonzero};
            geometry.Figures.Add(figure);

            if (!isOutline)
            {
                return new Path
                {
                    Data = geometry,
                    Fill = HighlightBrush
                };
            }

            return new Path
            {
                Data = geometry,
                Stroke = SelectedOutlineBrush,
                StrokeThickness = OutlineThickness
            };
        }

        private static Vector Normalize(Vector vector)
        {
            // A zero-length edge from a degenerate quad is returned unchanged instead of dividing
            // by zero, so no offset is applied along it.
            return vector.Length > 0 ? vector / vector.Length : vector;
        }
    
        private static Point ConvertPoint(Point2D pt)
        {
            return new Point(Standard.DpiHelper.STextToDpi(pt.X), Standard.DpiHelper.STextToDpi(pt.Y));
        }

        private static SolidColorBrush CreateFrozenBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
