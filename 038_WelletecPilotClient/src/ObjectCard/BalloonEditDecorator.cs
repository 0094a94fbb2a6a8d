/*
 * Draws a balloon outline whose bottom edge carries a downward arrow pointing at the horizontal
 * centre of another element. The arrow position is recomputed on each render by translating both
 * this decorator and ArrowTarget into CommonParent's coordinates, so both must be set or nothing
 * is drawn. Resizing the target triggers a redraw through a SizeChanged handler attached when
 * ArrowTarget is assigned.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Welletec.Pilot.Client.ObjectCard
{
    public class BalloonEditDecorator : AdornerDecorator
    {
        /// <summary>
        /// Only this property is registered with AffectsRender; changing the arrow properties does
        /// not by itself redraw the outline.
        /// </summary>
        public static readonly DependencyProperty BorderBrushProperty =
            DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(BalloonEditDecorator),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Height of the arrow, subtracted from ActualHeight to place the bottom edge; the arrow is
        /// twice this wide.
        /// </summary>
        public static readonly DependencyProperty BalloonArrowHeightProperty =
            DependencyProperty.Register("BalloonArrowHeight", typeof(double), typeof(BalloonEditDecorator), new PropertyMetadata(0d));

        public static readonly DependencyProperty ArrowTargetProperty =
            DependencyProperty.Register("ArrowTarget", typeof(FrameworkElement), typeof(BalloonEditDecorator), new PropertyMetadata(OnArrowTargetChanged)
            );

        public static readonly DependencyProperty CommonParentProperty =
            DependencyProperty.Register("CommonParent", typeof(FrameworkElement), typeof(BalloonEditDecorator), new PropertyMetadata(null)
            );

        public static readonly DependencyProperty ArrowBackgroundProperty =
            DependencyProperty.Register("ArrowBackground", typeof(Brush), typeof(BalloonEditDecorator), new PropertyMetadata(null));

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public double BalloonArrowHeight
        {
            get { return (double)GetValue(BalloonArrowHeightProperty); }
            set { SetValue(BalloonArrowHeightProperty, value); }
        }

        public FrameworkElement ArrowTarget
        {
            get { return (FrameworkElement)GetValue(ArrowTargetProperty); }
            set { SetValue(ArrowTargetProperty, value); }
        }

        public FrameworkElement CommonParent
        {
            get { return (FrameworkElement)GetValue(CommonParentProperty); }
            set { SetValue(CommonParentProperty, value); }
        }

        public Brush ArrowBackground
        {
            get { return (Brush)GetValue(ArrowBackgroundProperty); }
            set { SetValue(ArrowBackgroundProperty, value); }
        }

        public BalloonEditDecorator()
        {
            // Aliased edges keep the one-pixel border lines from being spread across two pixels by
            // anti-aliasing.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = new Pen(BorderBrush, 1);
            var arrowOffset = GetArrowOffset();
            // With no target or common parent the offset is NaN and the whole outline is skipped,
            // not just the arrow.
            if (double.IsNaN(arrowOffset)) return;

            var ht = ActualHeight - BalloonArrowHeight;
            drawingContext.DrawLine(pen, new Point(1, 0), new Point(ActualWidth, 0));
            drawingContext.DrawLine(pen, new Point(1, 0), new Point(1, ht));
            drawingContext.DrawLine(pen, new Point(ActualWidth, 0), new Point(ActualWidth, ht));

            // The arrow spans from offset minus height to offset plus height, and bottom holds the
            // x of its tip; with offset 50 and height 8 that is 42 to 58 with the tip at 50, and
            // the bottom edge leaves a gap between those two points.
            var left = arrowOffset - BalloonArrowHeight;
            var right = left + 2 * BalloonArrowHeight;
            var bottom = left + BalloonArrowHeight;

            drawingContext.DrawLine(pen, new Point(1, ht), new Point(left, ht));
            drawingContext.DrawLine(pen, new Point(right - 1, ht), new Point(ActualWidth, ht));

            var p1 = new Point(left, ht);
            var p2 = new Point(right - 1, ht);
            var p3 = new Point(bottom, ActualHeight);

            // The triangle is filled with ArrowBackground and no pen; only its two slanted sides
            // are stroked afterwards, so no line closes it along the bottom edge.
            var lineSegments = new[] { new LineSegment(p3, false), new LineSegment(p2, false) };
            var pathFigure = new PathFigure(p1, lineSegments, true);

            drawingContext.DrawGeometry(ArrowBackground,
                                        null,
                                        new PathGeometry(new[] { pathFigure }));

            drawingContext.DrawLine(pen, p1, p3);
            drawingContext.DrawLine(pen, p2, new Point(bottom - 1, ActualHeight));
        }

        /// <summary>
        /// Returns the x distance from this decorator's left edge to the horizontal centre of
        /// ArrowTarget, measured in CommonParent coordinates, or NaN when either element is
        /// missing.
        /// </summary>
        private double GetArrowOffset()
        {
            if (ArrowTarget == null || CommonParent == null) return double.NaN;
            var arrowAbsPosition = ArrowTarget.TranslatePoint(new Point(ArrowTarget.ActualWidth / 2, 0), CommonParent);
            var balloonAbsPosition = TranslatePoint(new Point(0, 0), CommonParent);
            return arrowAbsPosition.X - balloonAbsPosition.X;
        }

        /// <summary>
        /// Each newly assigned target gets a SizeChanged handler that invalidates this decorator's
        /// visual, so the arrow follows the target's width.
        /// </summary>
        private static void OnArrowTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var arrowTarget = e.NewValue as FrameworkElement;
            if (arrowTarget != null)
                arrowTarget.SizeChanged += (o, args) => ((FrameworkElement)d).InvalidateVisual();
        }
    }
}
