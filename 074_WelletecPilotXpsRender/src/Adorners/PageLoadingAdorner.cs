/*
 * Overlays a page with a loading indicator: a rotating three-quarter ring in the theme accent
 * colour above a localized caption in the foreground colour, both in one StackPanel that is the
 * adorner's only visual child. Measuring reports the page's render size as the adorner's size,
 * while the panel gets its natural size. Each arrange pass asks the visibleArea callback for the
 * part of the page that is on screen and centres the panel in it, so the indicator stays in view
 * when only part of the page is showing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Welletec.Pilot.XpsRender.Adorners
{
    internal sealed class PageLoadingAdorner : Adorner
    {
        private const double RING_SIZE = 32;
        private const double RING_THICKNESS = 3;
        private readonly FrameworkElement _content;
        private readonly Func<Rect> _visibleArea;

        /// <param name="page">Элемент страницы</param>
        /// <param name="visibleArea">
        /// Видимая на экране часть страницы в координатах страницы.
        /// Кольцо загрузки центрируется относительно пересечения видимости
        /// и границ страницы, чтобы оно было видно независимо
        /// от положения страницы в области просмотра.
        /// </param>
        public PageLoadingAdorner(UIElement page, Func<Rect> visibleArea)
            : base(page)
        {
            _visibleArea = visibleArea;
            // Hit testing is off, so clicks and mouse moves pass through to the page under the
            // indicator.
            IsHitTestVisible = false;

            var accentBrush = new SolidColorBrush(Theme.ColorScheme.ColorScheme.AccentColor);
            var foregroundBrush = new SolidColorBrush(Theme.ColorScheme.ColorScheme.ForegroundColor);
            var spinner = new Path
            {
                Width = RING_SIZE,
                Height = RING_SIZE,
                Stroke = accentBrush,
                StrokeThickness = RING_THICKNESS,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Data = CreateArc(),
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new RotateTransform(),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            // One full turn per second, repeated forever; the 0.5,0.5 transform origin makes the
            // ring turn about its own centre.
            spinner.RenderTransform.BeginAnimation(
                RotateTransform.AngleProperty,
                new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever });

            var label = new TextBlock
            {
                Text = Properties.Resources.PageLoading,
                Foreground = foregroundBrush,
                Margin = new Thickness(0, 8, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            var panel = new StackPanel();
            panel.Children.Add(spinner);
            panel.Children.Add(label);

            _content = panel;
            AddVisualChild(_content);
        }

        private static Geometry CreateArc()
        {
            // r = 32/2 - 3/2 = 14.5 and the centre is at 16, so the outer edge of the stroke
            // touches the 32-pixel box. The large clockwise arc from the top point (16, 1.5) to
            // the left point (1.5, 16) covers 270 degrees and leaves a quarter gap.
            const double r = RING_SIZE / 2 - RING_THICKNESS / 2;
            const double o = RING_SIZE / 2;
            var figure = new PathFigure { StartPoint = new Point(o, o - r) };
            figure.Segments.Add(new ArcSegment(new Point(o - r, o), new Size(r, r), 0, true, SweepDirection.Clockwise, true));
            var geometry = new PathGeometry { Figures = { figure } };
            // Freezing makes the geometry unmodifiable, so WPF need not watch it for changes.
            geometry.Freeze();
            return geometry;
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            return _content;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Unbounded space lets the panel report its natural size in DesiredSize, which
            // ArrangeOverride centres, while the adorner itself claims the whole page.
            _content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var area = _visibleArea();
            // An empty area, or one under a pixel in width or height, falls back to the whole page
            // rectangle.
            if (area.IsEmpty || area.Width < 1 || area.Height < 1)
            {
                area = new Rect(AdornedElement.RenderSize);
            }

            var size = _content.DesiredSize;
            // For an area of (0, 200, 600, 400) and a desired size of 80x50, the panel is placed
            // at (260, 375).
            _content.Arrange(new Rect(
                area.X + (area.Width - size.Width) / 2,
                area.Y + (area.Height - size.Height) / 2,
                size.Width,
                size.Height));
            return finalSize;
        }
    }
}
