/*
 * Mouse event arguments that carry a pointer position fixed when they are created, with or without
 * a stylus device, so handlers read Position instead of asking the mouse at handling time.
 */
using System.Windows;
using System.Windows.Input;

namespace Welletec.Pilot.BimViewer.Controls.HidingPanel
{
    class MouseMoveEventArgs : MouseEventArgs
    {
        public MouseMoveEventArgs(MouseDevice mouse, int timestamp, Point position)
            : base(mouse, timestamp)
        {
            Position = position;
        }

        public MouseMoveEventArgs(MouseDevice mouse, int timestamp, StylusDevice stylusDevice, Point position)
            : base(mouse, timestamp, stylusDevice)
        {
            Position = position;
        }

        public Point Position { get; }
    }
}
