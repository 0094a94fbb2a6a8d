/*
 * Draws one page's selection as translucent filled quadrilaterals on a Canvas and keeps the quads
 * and the selected area that produced them. SetSelectionQuads compares the incoming quads with the
 * stored ones and skips the rebuild when they match. Otherwise it clears the canvas and adds one
 * Path per quad, built by CreatePolygon. ConvertPoint maps each corner through
 * DpiHelper.STextToDpi. An attached property lets other elements reference this canvas.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Standard;


namespace Welletec.Pilot.XpsRender.TileRender
{
    class SelectionQuadsControl : Canvas
    {
        /// <summary>
        /// Alpha 0x60 (96 of 255) keeps the fill partly see-through, so content under a quad stays
        /// visible; every polygon shares this single brush instance.
        /// </summary>
        public static readonly SolidColorBrush SelectionBrush = new SolidColorBrush(Color.FromArgb(0x60, 0x56, 0xB4, 0xE9));

        #region Dependency property SelectionQuadsControlProperty
        /// <summary>
        /// Dependency property SelectionQuadsControlProperty
        /// </summary>
        public static readonly DependencyProperty SelectionQuadsControlProperty =
            DependencyProperty.RegisterAttached("SelectionQuadsControl", typeof(SelectionQuadsControl), typeof(SelectionQuadsControl), new PropertyMetadata(null));

        /// <summary>
        /// Stores a reference to this canvas on any element through the attached property;
        /// GetSelectionQuadsControl reads it back and returns null when nothing was set.
        /// </summary>
        public static void SetSelectionQuadsControl(DependencyObject element, SelectionQuadsControl value)
        {
            element.SetValue(SelectionQuadsControlProperty, value);
        }
        public static SelectionQuadsControl GetSelectionQuadsControl(DependencyObject element)
        {
            return (SelectionQuadsControl)element.GetValue(SelectionQuadsControlProperty);
        }
        #endregion

        private readonly int _pageIndex;
        public (Point2D start, Point2D end) SelectedArea { get; private set; }
        /// <summary>
        /// Reports stored quads, not drawn ones, so it is true even after a call with isVisible
        /// false.
        /// </summary>
        public bool IsAnySelected => _currentQuads.Any();
        public IReadOnlyList<Quad2D> GetSelectionQuads()
        {
            return _currentQuads;
        }
        /// <summary>
        /// Starts as an empty array so SequenceEqual and Any work before the first
        /// SetSelectionQuads call.
        /// </summary>
        private Quad2D[] _currentQuads = Array.Empty<Quad2D>();
        public SelectionQuadsControl(int pageIndex) 
        {
            _pageIndex = pageIndex;
        }


        public int PageIndex => _pageIndex;

        public void ClearSelectionQuads()
        {
            Children.Clear();
            SelectedArea = default;
            _currentQuads = Array.Empty<Quad2D>();
        }
        public void SetSelectionQuads(Quad2D[] quads, (Point2D start, Point2D end) selectedArea, bool isVisible)
        {
            // Element-wise comparison; an equal sequence returns early, leaving the children and
            // SelectedArea untouched.
            if (_currentQuads.SequenceEqual(quads))
                return;

            ClearSelectionQuads();
            // With isVisible false the canvas stays empty, yet the quads and the area below are
            // still recorded.
            if (isVisible)
            {
                foreach (var quad in quads)
                {
                    Children.Add(CreatePolygon(quad));
                }
            }
            
            SelectedArea = selectedArea;
            _currentQuads = quads;
        }

        private Path CreatePolygon(Quad2D quad)
        {
            var path = new Path();
            var figure = new PathGeometry { FillRule = FillRule.Nonzero };
            var myPathSegmentCollection = new PathFigure
            {
                StartPoint = ConvertPoint(quad.Ll),
                IsClosed = true,
                IsFilled = true,
            };

            // Corners go Ll, Ul, Ur, Lr, and IsClosed joins Lr back to Ll, so the outline follows
            // the quad's edges in order.
            myPathSegmentCollection.Segments.Add(new LineSegment { Point = ConvertPoint(quad.Ul) });
            myPathSegmentCollection.Segments.Add(new LineSegment { Point = ConvertPoint(quad.Ur) });
            myPathSegmentCollection.Segments.Add(new LineSegment { Point = ConvertPoint(quad.Lr) });

            figure.Figures.Add(myPathSegmentCollection);
            path.Data = figure;
            path.Fill = SelectionBrush;
            return path;
        }
        private static Point ConvertPoint(Point2D pt)
        {
            return new Point(DpiHelper.STextToDpi(pt.X), DpiHelper.STextToDpi(pt.Y));
        }
    }
}
