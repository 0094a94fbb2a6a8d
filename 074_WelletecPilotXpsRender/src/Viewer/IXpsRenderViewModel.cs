/*
 * Extends IDocumentLayer with the render view model. It holds the IDocumentViewer, its
 * ScrollViewer, zoom, loading and view-mode state, and blocking and background progress. It also
 * runs the comparison workflow: one compare rectangle on an optional page, setters for ghost
 * image, offset and snap, page filtering, a settings panel and toolbars, and events for rectangle
 * and page-pair changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsRender.Viewer
{
    public interface IXpsRenderViewModel : IDocumentLayer
    {
        event EventHandler OnDocumentLoaded;
        event EventHandler OnPageViewLoaded;
        event EventHandler OnDocumentShown;
        event EventHandler<ZoomChangedDirectionWatcherEventArgs> OnZoomChangedDirectionWatcher;
        event EventHandler<MenuOpenedEventArgs> OnMenuCreated;
        event EventHandler<RectEventArgs> OnCompareRectChanged;
        event EventHandler<RectEventArgs> OnCompareRectResizeCompleted;
        event EventHandler<CompareByPagesEventArgs> OnComparablePagesChanged;

        bool IsFullScreenModeAllowed { get; set; }
        bool IsRotationAllowed { get; set; }
        bool IsLoaded { get; }
        bool IsComparing { get; set; }
        Common.ClientFeatures ClientFeatures { get; }
        ViewMode ViewMode { get; }
        /// <summary>
        /// A separate property from IDocumentViewer.Zoom; the interface does not link the two.
        /// </summary>
        double Zoom { get; set; }
        ScrollViewer ScrollViewer { get; }
        IDocumentViewer DocumentViewer { get; }
        DocumentContext Context { get; }
        ICompareSettings CompareSettingsPanelModel { get; }
        BackgroundProgress BackgroundProgress { get; set; }
        void ShowBlockingProgress(string messgae);
        void HideBlockingProgress();
        void HideDocumentExplorer();
        void ResetNavigation();
        void HideCompareInfo();
        void IncreaseZoom();
        void DecreaseZoom();
        /// <summary>
        /// pageIndex is nullable like CompareRectPage, so a rectangle can be set without a page.
        /// </summary>
        void AddOrChangeCompareRect(Rect rect, int? pageIndex);
        void RemoveCompareRects();
        Rect CompareRect { get; }
        int? CompareRectPage { get; }
        void SetCompareRectGhost(ImageSource ghost);
        void SetCompareRectOffset(Vector? offset);
        void SetCompareRectSnap(Rect? snap);
        /// <summary>
        /// Uses the same int array form that ProcessFilterPagesChanged accepts.
        /// </summary>
        int[] FilteredPages { get; }
        void ShowCompareSettingsPanel(ICompareSettings settings, int foundDifference);
        void ShowEmptyToolBar();
        void SetTextForEmptyToolBar(string leftRangeText, string rightRangeText);
        void SetCompareMaxPages(int leftMaxPage, int rightMaxPage);
        void ShowCompareByPagesToolBar();
        void HideCompareByPagesToolBar();
        void HideComparePanel();
        void ProcessFilterPagesChanged(int[] filteredPages);
        void RestartCompare();
        /// <summary>
        /// Same signature as IPreviewModel.PreventChangesLost; bringIntoView defaults to null.
        /// </summary>
        void PreventChangesLost(Action bringIntoView = null);
        IDocumentPaginatorSource Document { get; }
    }
}
