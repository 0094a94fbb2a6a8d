/*
 * Contract for an element drawn over a host surface. It exposes its edges, size and height limit
 * and a settable visibility so callers can place it, and Hide takes a flag saying whether the hide
 * happens during disposal.
 */
using System.Windows;

namespace Welletec.Pilot.BimViewer.Controls.AirspaceOverlay
{
    public interface IAirspaceOverlayDrawable
    {
        double Left { get; }
        double Right { get; }
        double Top { get; }
        double Bottom { get; }

        double Width { get; }
        double Height { get; }
        double MaxHeight { get; }

        Visibility Visibility { get; set; }

        void Show();
        void Hide(bool isDisposing);
    }
}
