/*
 * Event data that carries a zoom value, set at construction and read-only to subscribers.
 */
using System;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public class ZoomChangedDirectionWatcherEventArgs : EventArgs
    {
        public double ZoomValue { get; private set; }

        public ZoomChangedDirectionWatcherEventArgs(double zoomValue)
        {
            ZoomValue=zoomValue;
        }

    }
}
