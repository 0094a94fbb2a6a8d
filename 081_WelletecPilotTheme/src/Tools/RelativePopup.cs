/*
 * Follows the owning window only while the popup is open. Opening records the window's position
 * and subscribes to its moves, each move shifts the offsets by the change since the last recorded
 * position, and closing unsubscribes.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Welletec.Pilot.Theme.Tools
{
    /// <summary>
    /// A popup placed by absolute offsets that keeps its place relative to its window: when the
    /// window moves, the offsets move with it.
    /// </summary>
    public class RelativePopup : Popup
    {
        private Window _window;
        private Point _windowPosition;

        public RelativePopup()
        {
            Placement = PlacementMode.Absolute;
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            _window = Window.GetWindow(this);
            if (_window == null)
                return;
            // This is the baseline for the first move: a window at Left 100 that moves to 130 adds
            // 30 to HorizontalOffset.
            _windowPosition = new Point(_window.Left, _window.Top);
            _window.LocationChanged += OnWindowLocationChanged;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // A popup opened outside any window has no handler to remove.
            if (_window != null)
                _window.LocationChanged -= OnWindowLocationChanged;
            _window = null;
        }

        private void OnWindowLocationChanged(object sender, EventArgs e)
        {
            HorizontalOffset += _window.Left - _windowPosition.X;
            VerticalOffset += _window.Top - _windowPosition.Y;
            _windowPosition = new Point(_window.Left, _window.Top);
        }
    }
}
