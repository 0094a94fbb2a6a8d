/*
 * Contract for a view holding one comparison rectangle on an optional page, with change and
 * resize-completed events and setters for ghost image, offset and snap.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Welletec.Pilot.XpsRender.Compare;

namespace Welletec.Pilot.DocumentComparer
{
    public interface IComparableRect
    {
        event EventHandler<RectEventArgs> OnCompareRectChanged;
        event EventHandler<RectEventArgs> OnCompareRectResizeCompleted;
        /// <summary>
        /// A null pageIndex is allowed by the signature, matching the nullable CompareRectPage.
        /// </summary>
        void AddOrChangeCompareRect(Rect rect, int? pageIndex);
        void RemoveCompareRects();
        Rect CompareRect { get; }
        int? CompareRectPage { get; }
        void SetCompareRectGhost(ImageSource ghost);
        void SetCompareRectOffset(Vector? offset);
        void SetCompareRectSnap(Rect? snap);        
    }
}
