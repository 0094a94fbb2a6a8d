/*
 * One on-page measurement control. It raises delete, selected and created events and is laid out
 * through Arrange and DesiredSize. It exposes its Visual, is bound to a page view and a page
 * number, and can stop creation or be deleted.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Welletec.Pilot.XpsRender.AreaCalculation
{
    public interface ICalculationControl
    {
        event EventHandler DeleteEvent;
        event EventHandler SelectedEvent;
        event EventHandler CreatedEvent;
        void Arrange(Rect rect);
        void SetHitTestVisible(bool isHitTestVisible);
        Size DesiredSize { get; }
        Visual Visual { get; }
        bool IsSelected { get; set; }
        bool IsCreated { get; }
        void StopCreate();
        void SetPageView(DocumentPageView pageView);
        int PageNumber { get; }
        void Delete();
    }
}
