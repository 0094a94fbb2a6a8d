/*
 * Immutable event data with a text label's four canvas edge positions. The constructor takes them
 * in top, left, right, bottom order, which differs from the property order.
 */
using System;

namespace Welletec.Pilot.XpsRender.Controls
{
    public class TextLabelEventArgs : EventArgs
    {
        public double CanvasLeft { get; }

        public double CanvasTop { get; }

        public double CanvasRight { get; }

        public double CanvasBottom { get; }

        public TextLabelEventArgs(double canvasTop, double canvasLeft, double canvasRight, double canvasBottom)
        {
            CanvasLeft = canvasLeft;
            CanvasTop = canvasTop;
            CanvasBottom = canvasBottom;
            CanvasRight = canvasRight;
        }
    }
}
