using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.DataClasses;
using Standard;

namespace Welletec.Pilot.XpsRender.TileRender
{
    /// <summary>
    /// Overlay of one page that highlights the text of text sticky notes drawn without the WPF
    /// annotation store (turbo mode). A note's range is a start and an end point in page units;
    /// the renderer gives the quads of the text between them, which are drawn and kept per note.
    /// </summary>
    public class AnnotationQuadsControl : Canvas
    {
        public static readonly SolidColorBrush TextNoteBrush = new SolidColorBrush(Color.FromArgb(0x60, 0xFF, 0xD7, 0x00));

        #region Dependency property AnnotationQuadsControlProperty
        public static readonly DependencyProperty AnnotationQuadsControlProperty =
            DependencyProperty.RegisterAttached("AnnotationQuadsControl", typeof(AnnotationQuadsControl), typeof(AnnotationQuadsControl), new PropertyMetadata(null));

        public static void SetAnnotationQuadsControl(DependencyObject element, AnnotationQuadsControl value)
        {
            element.SetValue(AnnotationQuadsControlProperty, value);
        }

        public static AnnotationQuadsControl GetAnnotationQuadsControl(DependencyObject element)
        {
            return (AnnotationQuadsControl)element.GetValue(AnnotationQuadsControlProperty);
        }
        #endregion

        private readonly int _pageIndex;
        private readonly ITilesManager _tilesManager;
        private readonly Dictionary<Guid, List<UIElement>> _notes = new Dictionary<Guid, List<UIElement>>();

        public AnnotationQuadsControl(int pageIndex, ITilesManager tilesManager)
        {
            _pageIndex = pageIndex;
            _tilesManager = tilesManager;
            // Clicks reach the page and its text selection underneath.
            IsHitTestVisible = false;
        }

        public int PageIndex => _pageIndex;

        /// <summary>
        /// Highlights the text between (x1, y1) and (x2, y2), page units, for the note. The renderer
        /// is asked off the UI thread; the highlight is added where the call came from.
        /// </summary>
        public async Task AddTextNote(Guid annotationId, double x1, double y1, double x2, double y2)
        {
            var quads = await Task.Run(() => _tilesManager.GetSelectionQuads(_pageIndex,
                ((float)x1).DpiToSText(), ((float)y1).DpiToSText(),
                ((float)x2).DpiToSText(), ((float)y2).DpiToSText()));
            if (quads == null)
                return;

            if (!_notes.TryGetValue(annotationId, out var elements))
            {
                elements = new List<UIElement>();
                _notes[annotationId] = elements;
            }
            foreach (var quad in quads)
            {
                var polygon = CreatePolygon(quad);
                elements.Add(polygon);
                Children.Add(polygon);
            }
        }

        public void RemoveTextNote(Guid annotationId)
        {
            if (!_notes.TryGetValue(annotationId, out var elements))
                return;
            foreach (var element in elements)
            {
                Children.Remove(element);
            }
            _notes.Remove(annotationId);
        }

        private static Path CreatePolygon(Quad2D quad)
        {
            var figure = new PathFigure { StartPoint = ConvertPoint(quad.Ll), IsClosed = true, IsFilled = true };
            figure.Segments.Add(new LineSegment { Point = ConvertPoint(quad.Ul) });
            figure.Segments.Add(new LineSegment { Point = ConvertPoint(quad.Ur) });
            figure.Segments.Add(new LineSegment { Point = ConvertPoint(quad.Lr) });
            var geometry = new PathGeometry { FillRule = FillRule.Nonzero };
            geometry.Figures.Add(figure);
            return new Path { Data = geometry, Fill = TextNoteBrush };
        }

        private static Point ConvertPoint(Point2D pt)
        {
            return new Point(pt.X.STextToDpi(), pt.Y.STextToDpi());
        }
    }
}
