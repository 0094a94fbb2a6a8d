/*
 * Abstracts the viewer surface other code relies on: zoom value with step and fit commands, the
 * page border toggle, current and selected page numbers, the shown page views, point translation
 * and the horizontal scroll bar.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Welletec.Pilot.XpsRender.Annotations.Interfaces;

namespace Welletec.Pilot.XpsRender.Viewer;

public interface IDocumentViewer
{
    ScrollBar GetHorizontalScrollBar();
    void FitToMaxPagesAcross();

    double Zoom { get; set; }
    void IncreaseZoom();
    void DecreaseZoom();
    bool ShowPageBorders { get; set; }
    void FitToWidth();
    void FitToHeight();

    int ViewPageNumber { get; set; }
    int SelectedPageViewNumber { get; set; }

    ReadOnlyCollection<DocumentPageView> PageViews { get; }
    Point TranslatePoint(Point point, UIElement relativeTo);
}
