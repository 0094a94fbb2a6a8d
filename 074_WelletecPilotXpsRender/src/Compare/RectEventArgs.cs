/*
 * Immutable event data for a rectangle, with its optional page index, whether it was moved or
 * newly created, the rectangle being dragged, and a snap radius.
 */
using System;
using System.Windows;

namespace Welletec.Pilot.XpsRender.Compare {
    public class RectEventArgs : EventArgs {
        public Rect Rect { get; }

        public int? PageIndex { get; }

        public bool IsMove { get; }

        public bool IsNew { get; }

        public Rect DragRect { get; }

        public double SnapRadius { get; }

        public RectEventArgs(Rect rect, int? pageIndex = null, bool isMove = false, bool isNew = false, Rect? dragRect = null, double snapRadius = 0.0) {
            Rect = rect;
            PageIndex = pageIndex;
            IsMove = isMove;
            IsNew = isNew;
            // When no drag rectangle is given, DragRect equals Rect.
            DragRect = dragRect ?? rect;
            SnapRadius = snapRadius;
        }
    }
}
