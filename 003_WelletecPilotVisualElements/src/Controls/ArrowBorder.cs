/*
 * Draws a bordered rounded box with a triangular pointer on its top or bottom edge, placed under
 * the horizontal centre of ArrowTarget. OnRender paints everything itself and gets the arrow's x
 * from GetArrowOffset, which compares both elements in CommonParent's coordinates and falls back
 * to the middle of this control. A resize of CommonParent, or the one redraw queued after the
 * first render, makes the arrow line up again once layout has settled.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Point = System.Windows.Point;
using Pen = System.Windows.Media.Pen;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.VisualElements.Controls
{
    public class ArrowBorder : Border
    {
        /// <summary>
        /// Arrow height; the base is twice this wide and centred on the arrow offset.
        /// </summary>
        private const double ARROW_HEIGHT = 10;
        /// <summary>
        /// Changing only this value does not cause a redraw.
        /// </summary>
        public static readonly DependencyProperty ArrowTargetProperty =
            DependencyProperty.Register("ArrowTarget", typeof (FrameworkElement), typeof (ArrowBorder),
                                        new PropertyMetadata(null));
        public static readonly DependencyProperty CommonParentProperty =
            DependencyProperty.Register("CommonParent", typeof(FrameworkElement), typeof(ArrowBorder), 
            new PropertyMetadata(null, OnArrowTargetChanged));

        public static readonly DependencyProperty ArrowPlacementProperty =
            DependencyProperty.Register("ArrowPlacement", typeof (ArrowPlacement), typeof (ArrowBorder),
                                        new PropertyMetadata(default(ArrowPlacement)));

        public static readonly DependencyProperty HandleMouseDownProperty =
            DependencyProperty.Register("HandleMouseDown", typeof(bool), typeof(ArrowBorder),
                new PropertyMetadata(false));

        /// <summary>
        /// Makes sure only one extra redraw is queued per instance.
        /// </summary>
        private bool _firstRender = true;

        public FrameworkElement ArrowTarget
        {
            get { return (FrameworkElement) GetValue(ArrowTargetProperty); }
            set { SetValue(ArrowTargetProperty, value); }
        }

        public FrameworkElement CommonParent
        {
            get { return (FrameworkElement) GetValue(CommonParentProperty); }
            set { SetValue(CommonParentProperty, value); }
        }

        public ArrowPlacement ArrowPlacement
        {
            get { return (ArrowPlacement) GetValue(ArrowPlacementProperty); }
            set { SetValue(ArrowPlacementProperty, value); }
        }

        public bool HandleMouseDown
        {
            get { return (bool)GetValue(HandleMouseDownProperty); }
            set { SetValue(HandleMouseDownProperty, value); }
        }
        /// <summary>
        /// Border's own rendering is not called, so BorderThickness.Left is the single stroke width
        /// for both the box and the arrow.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = new Pen { Brush = BorderBrush, Thickness = BorderThickness.Left };

            var arrowOffset = GetArrowOffset();

            if (Double.IsNaN(arrowOffset))
            {
                return;
            }

            // В первый заход всё не правильно рисуется, так как размеры элементов могут меняться + рисование реже выполняется
            if (_firstRender)
            {
                _firstRender = false;
                // Background priority lets pending layout finish before the redraw runs.
                Dispatcher.RunAsync(InvalidateVisual, DispatcherPriority.Background);
            }

            // For any placement but Top, the box covers the upper ActualHeight minus 10, the arrow
            // base lies on the box's bottom edge and the tip is at the control's bottom;
            // ActualHeight 50 gives a box 40 high and a tip at y 50.
            var rt = ActualHeight - ARROW_HEIGHT;

            var rect = new Rect(0, 0, ActualWidth - 1, rt);

            var w = rt;
            var r = ActualHeight;

            if (ArrowPlacement == ArrowPlacement.Top)
            {
                // For Top, the box moves down by 10, the base sits at y 11 just inside the box and
                // the tip is at y 0.
                rt = ARROW_HEIGHT;

                rect = new Rect(0, rt, ActualWidth - 1, ActualHeight - ARROW_HEIGHT - 1);

                w = rt + 1;
                r = 0;
            }

            // This is half the pen width; offsetting the guidelines by it snaps the outline to
            // device pixels.
            var doubleThickness = pen.Thickness / 2;
            var guidelines = new GuidelineSet();

            guidelines.GuidelinesX.Add(rect.Left + doubleThickness);
            guidelines.GuidelinesX.Add(rect.Right + doubleThickness);
            guidelines.GuidelinesY.Add(rect.Top + doubleThickness);
            guidelines.GuidelinesY.Add(rect.Bottom + doubleThickness);

            drawingContext.PushGuidelineSet(guidelines);
            // CornerRadius.TopLeft sets the radius of every corner.
            drawingContext.DrawRoundedRectangle(Background, pen, rect, CornerRadius.TopLeft, CornerRadius.TopLeft);
            drawingContext.Pop();
            
            // An offset of 100 gives a base from x 90 to 109 and a tip at x 100.
            var bottomLeft = arrowOffset - ARROW_HEIGHT;
            var bottomRight = bottomLeft + 2 * ARROW_HEIGHT;
            var midDown = bottomLeft + ARROW_HEIGHT;

            var pathGeometry = new Point(bottomLeft, w);
            var lineBottomRight = new Point(bottomRight - 1, w);
            var lineTop = new Point(midDown, r);

            var seg1 = new LineSegment(lineTop, false);
            var seg2 = new LineSegment(lineBottomRight, false);
            var figure = new PathFigure(pathGeometry, new[] { seg1, seg2 }, false) { IsClosed = true };
            // The triangle is filled after the box and with no pen, so it covers the box outline
            // under its base; only the slanted sides are stroked.
            drawingContext.DrawGeometry(Background, null, new PathGeometry(new[] { figure }));
            drawingContext.DrawLine(pen, pathGeometry, lineTop);
            drawingContext.DrawLine(pen, lineBottomRight,
                new Point(midDown - 1, r));
        }

        /// <summary>
        /// A target centre at 250 and this control at 150 in CommonParent give 100.
        /// </summary>
        private double GetArrowOffset()
        {
            if (ArrowTarget == null || CommonParent == null)
            {
                return ActualWidth / 2;
            }

            var targetPointOnCommonParent = ArrowTarget.TranslatePoint(new Point(ArrowTarget.ActualWidth / 2, 0), CommonParent);
            var blackPointOnCommonParent = TranslatePoint(new Point(0, 0), CommonParent);

            var offset = targetPointOnCommonParent.X - blackPointOnCommonParent.X;

            return offset;
        }

        private static void OnArrowTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fe = e.NewValue as FrameworkElement;
            if (fe == null)
                return;
            // The lambda captures d, so it redraws the ArrowBorder the property was set on.
            fe.SizeChanged += (o, args) => ((FrameworkElement)d).InvalidateVisual();
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from bubbling to ancestors.
            if (HandleMouseDown)
            {
                e.Handled = true;
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new Theme.Controls.AlwaysVisibleUiElementAutomationPeer(this);
        }
    }
}
