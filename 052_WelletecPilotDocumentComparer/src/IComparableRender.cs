/*
 * Full surface a document view offers to comparison: the comparison rectangle, the page-range
 * toolbar, and disposal. Beyond those it covers the comparison lifecycle and compare mode, zoom
 * and scrolling, page geometry, difference drawing and navigation, alignment guides, progress
 * display and the settings panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Welletec.Pilot.DocumentComparer.DataStructures;
using Welletec.Pilot.DocumentComparer.UI;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.XpsRender.Tools;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.DocumentComparer
{
    
    /// <summary>
    /// Inherits IDisposable, so every owner of a render must dispose it.
    /// </summary>
    public interface IComparableRender : IComparableRect, ICompareByPagesHandler, IDisposable
    {
        void StartComparison();
        void EndComparison();
        void ShowCompareProgress(BackgroundProgress progress);
        void HideCompareProgress(BackgroundProgress progress);

        /// <summary>
        /// Zoom can be set directly or stepped with IncreaseZoom and DecreaseZoom.
        /// </summary>
        double Zoom { get; set; }
        int PageCount { get; }
        ScrollViewer ScrollViewer { get; }
        /// <summary>
        /// Per-page heights and the vertical spacing between pages describe the vertical layout of
        /// the document.
        /// </summary>
        IReadOnlyList<double> GetPagesHeight();
        double GetVerticalPageSpacing();
        
        event EventHandler<ZoomChangedDirectionWatcherEventArgs> ZoomChangedSync;

        DocumentContext GetDocumentContext();
        void EnableComparisionMode();
        void DisableComparisionMode();
        void OnDocumentShown();

        void IncreaseZoom();
        void DecreaseZoom();

        void RemoveDiffAdorner();
        void ShowAlignmentGuide(AlignmentGuide guide);
        /// <summary>
        /// Drawing is delegated to the supplied factory, which creates adorners per page and for
        /// the scroll bar.
        /// </summary>
        void Draw(IDiffAdornerFactory factory);
        void GoToDifference(DiffCooridnate diffRect);

        void ShowCompareSettingsPanel(ICompareSettings settings, ComparedDocs compareResult);
        List<Point> Points { get; }
        /// <summary>
        /// The filtered page selection is an int array; ProcessFilterPagesChanged receives a new
        /// array to apply.
        /// </summary>
        int[] FilteredPages { get; }
        void ProcessFilterPagesChanged(int[] eventArgsLeftRange);
        void HideNavigation();
        IDocumentPaginatorSource DocumentPaginatorSource { get; }
    }


}
