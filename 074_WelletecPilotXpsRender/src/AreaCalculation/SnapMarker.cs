using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    /// <summary>
    /// The small square a measuring control shows where its point snapped; hidden while the point
    /// snaps to nothing. The canvas is in page units, so the size is divided by the zoom to stay
    /// the same on screen.
    /// </summary>
    public class SnapMarker
    {
        private const double MARKER_SIZE = 10; // pixels on screen

        private readonly Rectangle _marker;
        private readonly MeasureSnap _snap;

        public SnapMarker(Canvas canvas, int zIndex, MeasureSnap snap)
        {
            _snap = snap;
            _marker = new Rectangle
            {
                Stroke = Brushes.Green,
                Fill = Brushes.Transparent,
                IsHitTestVisible = false,
                Visibility = Visibility.Collapsed
            };
            Panel.SetZIndex(_marker, zIndex);
            canvas?.Children.Add(_marker);
        }

        public void Show(Point point, SnapKind kind, double scale)
        {
            if (kind == SnapKind.None || _snap == null)
            {
                Hide();
                return;
            }

            var size = MARKER_SIZE / scale;
            _marker.Width = size;
            _marker.Height = size;
            _marker.StrokeThickness = 1.5 / scale;
            Canvas.SetLeft(_marker, point.X - size / 2);
            Canvas.SetTop(_marker, point.Y - size / 2);
            _marker.Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            _marker.Visibility = Visibility.Collapsed;
        }
    }
}
