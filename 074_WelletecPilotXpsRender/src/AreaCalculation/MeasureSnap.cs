using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using Standard;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    /// <summary>
    /// Snaps a measuring point to the page's drawing (ends, centres, intersections of its lines)
    /// through the page geometry the tiles manager reads from the renderer. Without a tiles
    /// manager or geometry the point stays where it is.
    /// </summary>
    public class MeasureSnap
    {
        private const double SNAP_DISTANCE = 10; // pixels on screen

        private readonly Func<ITilesManager> _tilesManager;

        public MeasureSnap(Func<ITilesManager> tilesManager)
        {
            _tilesManager = tilesManager;
        }

        /// <summary>
        /// position and previous are in page units (1/96 inch); scale is the view's zoom, so the
        /// snap distance stays the same on screen.
        /// </summary>
        public Point Snap(DocumentPageView pageView, Point position, double scale, Point? previous, out SnapKind kind)
        {
            kind = SnapKind.None;
            var geometry = _tilesManager?.Invoke()?.GetPageGeometry(pageView.PageNumber);
            if (geometry == null)
                return position;

            var x = DpiHelper.DpiToSText((float)position.X);
            var y = DpiHelper.DpiToSText((float)position.Y);
            var radius = DpiHelper.DpiToSText((float)(SNAP_DISTANCE / scale));
            float snapX, snapY;
            kind = previous.HasValue
                ? geometry.Snap(x, y, radius, DpiHelper.DpiToSText((float)previous.Value.X), DpiHelper.DpiToSText((float)previous.Value.Y), out snapX, out snapY)
                : geometry.Snap(x, y, radius, out snapX, out snapY);
            if (kind == SnapKind.None)
                return position;

            return new Point(DpiHelper.STextToDpi(snapX), DpiHelper.STextToDpi(snapY));
        }
    }
}
