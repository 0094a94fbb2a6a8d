/*
 * Keeps two or more document renders in step during a side-by-side comparison and runs the
 * comparison itself. Scroll, zoom and compare-rectangle changes from one render are passed on to
 * the others. One ScrollSynchronizer is shared by every method. CompareAsync resets it, runs the
 * page analyzer, draws difference adorners on the first two documents, and stores the result's
 * alignment and area shift in the synchronizer. TryMapDifference later uses that stored state, or
 * the overlay area recorded during the comparison, to move a difference from one document's
 * coordinates into another's. Reset clears the synchronizer and the recorded area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.DocumentComparer.UI;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.DocumentComparer
{
    public class CompareWorker : ICompareWorker
    {
        private readonly IPageAnalyzer _pageAnalyzer;
        private readonly ScrollSynchronizer _scrollSynchronizer = new ScrollSynchronizer();
        /// <summary>
        /// Offset from the first document's compare rectangle to the second's. It is only recorded
        /// when a rectangle is moved while exactly two documents are compared, and it is zero until
        /// then or after ResetCompareAreaOffset.
        /// </summary>
        private Vector _areaOffset;
        /// <summary>
        /// Set only by CompareAsync, in Overlay mode when the compare area has a pair index, and
        /// null otherwise. While it is set, TryMapDifference uses a fixed offset instead of the
        /// scroll synchronizer.
        /// </summary>
        private (IComparableRender Left, IComparableRender Right, Vector LeftToRightOffset, int PairIndex)? _comparedArea;

        public CompareWorker(IPageAnalyzer pageAnalyzer)
        {
            _pageAnalyzer = pageAnalyzer;
        }

        public void SynchronizeScroll(ScrollViewer sender, List<IComparableRender> documentsInComparing)
        {
            _scrollSynchronizer.Synchronize(sender, documentsInComparing);
        }

        public void AlignScroll(List<IComparableRender> documentsInComparing)
        {
            // The first document leads the alignment. A null list passes null as the leader.
            _scrollSynchronizer.Align(documentsInComparing?.FirstOrDefault(), documentsInComparing);
        }

        public void SynchronizeCompareRect(IComparableRender sender, List<IComparableRender> documentsInComparing, RectEventArgs e)
        {
            int senderIndex = documentsInComparing.IndexOf(sender);

            // A move with two documents only records the offset between the existing rectangles
            // and does not copy the rectangle. For example, a left rectangle at (10,20) and a
            // right one at (40,25) give an offset of (30,5).
            if (e.IsMove && documentsInComparing.Count == 2)
            {
                _areaOffset = documentsInComparing[1].CompareRect.TopLeft - documentsInComparing[0].CompareRect.TopLeft;
                ShowAreaOffset(documentsInComparing);
                return;
            }

            for (int i = 0; i < documentsInComparing.Count; i++)
            {
                IComparableRender document = documentsInComparing[i];
                if (document != sender)
                {
                    Rect moved = e.Rect;
                    // The offset applies only to rectangles tied to a page, and only when the
                    // sender is in the list. Documents after the sender get rect+offset and
                    // documents before it get rect−offset, so a sender at index 0 places the right
                    // rectangle at (rect.X+30, rect.Y+5).
                    if (e.PageIndex != null && senderIndex >= 0)
                    {
                        moved.Offset(i > senderIndex ? _areaOffset : -_areaOffset);
                    }
                    document.AddOrChangeCompareRect(moved, GetPairedPage(e.PageIndex, document));
                }
            }
            ShowAreaOffset(documentsInComparing);
        }

        /// <summary>
        /// Clamps the page into the target document's range: page 7 with PageCount 5 gives 4. With
        /// PageCount 0, Min(7,−1) is −1 and Max gives 0. A null page stays null.
        /// </summary>
        private static int? GetPairedPage(int? page, IComparableRender doc)
        {
            if (page == null) return null;
            return Math.Max(0, Math.Min(page.Value, doc.PageCount - 1));
        }

        private void ShowAreaOffset(List<IComparableRender> documentsInComparing)
        {
            if (documentsInComparing.Count != 2) return;
            // The offset is shown only on the second document, and only when the first has a
            // compare rectangle on some page.
            var areaSelected = documentsInComparing[0].CompareRectPage != null;
            documentsInComparing[0].SetCompareRectOffset(null);
            documentsInComparing[1].SetCompareRectOffset(areaSelected ? (Vector?) _areaOffset : null);
        }

        public void ResetCompareAreaOffset()
        {
            _areaOffset = new Vector();
        }

        public void SynchronizeCompareByPages(IComparableRender sender, List<IComparableRender> documentsInComparing)
        {
            var left = documentsInComparing[0];
            var right = documentsInComparing[1];

            // Page limits are set only when neither document has a page filter.
            if (left.FilteredPages == null && right.FilteredPages == null)
            {
                sender.SetMaxPages(left.PageCount, right.PageCount);
            }
            
            sender.ShowToolBar();

            foreach (var document in documentsInComparing)
            {
                if (sender != document)
                {
                    document.ShowEmptyToolBar();
                }
            }
        }

        public void SynchronizeZoom(IComparableRender sender, List<IComparableRender> documentsInComparing, ZoomChangedDirectionWatcherEventArgs e)
        {
            foreach (var document in documentsInComparing)
            {
                if (sender == document) continue;
                // Documents already within 0.01 of the new zoom are skipped, so an unchanged zoom
                // is not set again.
                if (Math.Abs(document.Zoom - e.ZoomValue) < 0.01) continue;

                // The sender is marked as zoom leader before each other document's zoom changes.
                _scrollSynchronizer.LeadZoom(sender);
                document.Zoom = e.ZoomValue;
            }
        }

        public async Task<ComparedDocs> CompareAsync(List<IComparableRender> documentsInComparing, CancellationToken token, IExceptionListener exceptionInvoker, CompareEngineMode mode, IProgress<CompareProgressInfo> progress = null)
        {
            // Cleared first so that no alignment from an earlier comparison stays in use while
            // this one runs or after it fails.
            _scrollSynchronizer.Reset();

            try
            {
                var doc1 = documentsInComparing[0];
                var doc2 = documentsInComparing[1];

                var rectCompareArea = new CompareArea(doc1.CompareRect, doc2.CompareRect, doc1.CompareRectPage);

                // The stored offset runs from the left area's top-left to the right area's. It is
                // used both for difference mapping and as the synchronizer's area shift.
                _comparedArea = mode == CompareEngineMode.Overlay && rectCompareArea.PairIndex is int pairIndex
                    ? (doc1, doc2, rectCompareArea.Right.TopLeft - rectCompareArea.Left.TopLeft, pairIndex)
                    : ((IComparableRender Left, IComparableRender Right, Vector LeftToRightOffset, int PairIndex)?) null;

                var diffDrawing = await _pageAnalyzer.GetDifferenceParallelAsync(
                    doc1.GetDocumentContext(),
                    doc2.GetDocumentContext(),
                    mode,
                    rectCompareArea,
                    doc1.FilteredPages,
                    doc2.FilteredPages,
                    token,
                    progress);

                // On cancellation or an empty result, the existing adorners and points stay as
                // they are.
                if (token.IsCancellationRequested || diffDrawing == null)
                {
                    return null;
                }

                var adornerFactoryDoc1 = new RegularDiffAdornerFactory(diffDrawing.Doc1, diffDrawing.Doc1.Count);
                var adornerFactoryDoc2 = new RegularDiffAdornerFactory(diffDrawing.Doc2, diffDrawing.Doc2.Count);

                // The token is checked again, so a cancellation that arrives after the analysis
                // completes leaves the adorners unchanged.
                if (!token.IsCancellationRequested)
                {
                    // The old adorner and point list are cleared before the new points are added,
                    // so differences from earlier runs do not pile up.
                    doc1.RemoveDiffAdorner();
                    doc1.Points.Clear();
                    doc1.Points.AddRange(diffDrawing.Doc1Points.Select(p => p.PositionPoint));
                    doc1.Draw(adornerFactoryDoc1);

                    doc2.RemoveDiffAdorner();
                    doc2.Points.Clear();
                    doc2.Points.AddRange(diffDrawing.Doc2Points.Select(p => p.PositionPoint));
                    doc2.Draw(adornerFactoryDoc2);
                }

                _scrollSynchronizer.SetAlignment(doc1, doc2, diffDrawing.Alignment);
                // Without an overlay area, the shift is a zero vector and the pair index is null.
                _scrollSynchronizer.SetAreaShift(this._comparedArea?.PairIndex, this._comparedArea?.LeftToRightOffset ?? new Vector());

                return diffDrawing;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return null;
            }
            catch (Exception ex)
            {
                if (token.IsCancellationRequested)
                {
                    return null;
                }
                // After a real failure, the synchronizer is cleared before the error goes to the
                // listener, and null is returned. Failures that arrive after cancellation are
                // dropped quietly.
                _scrollSynchronizer.Reset();
                exceptionInvoker.HandleError(ex);
                return null;
            }
        }

        /// <summary>
        /// Преобразует координаты отличия из системы координат одного документа в систему координат другого,
        /// используя синхронизированную прокрутку обоих документов.
        /// </summary>
        public bool TryMapDifference(IComparableRender source, IComparableRender target, DiffCooridnate difference,
            out DiffCooridnate mapped)
        {
            // Callers get the unchanged difference when false is returned.
            mapped = difference;
            if (source == null || target == null || difference == null)
            {
                return false;
            }

            //режим сравнения заранее заданных областей: преобразование - фиксированное смещение областей,
            //точное между парами областей (с точностью до порядка документов)
            if (_comparedArea is var comparedArea && comparedArea.HasValue)
            {
                var area = comparedArea.Value;
                Vector delta;
                if (ReferenceEquals(source, area.Left) && ReferenceEquals(target, area.Right))
                {
                    delta = area.LeftToRightOffset;
                }
                else if (ReferenceEquals(source, area.Right) && ReferenceEquals(target, area.Left))
                {
                    delta = -area.LeftToRightOffset;
                }
                else
                {
                    // Documents outside the compared pair are mapped with no shift, and the method
                    // still reports success.
                    delta = new Vector();
                }

                var movedRect = difference.BoundsRect;
                movedRect.Offset(delta);
                mapped = new DiffCooridnate(movedRect, difference.PageNumber);
                return true;
            }

            //синхронизированная прокрутка: отображение по опорным точкам синхронизации
            if (!_scrollSynchronizer.TryMapPosition(source, target, difference.PageNumber,
                    difference.BoundsRect.Top, out int toPage, out double toY))
            {
                return false;
            }
            // Only the top edge and page come from the synchronizer. X, width and height are kept,
            // so a rectangle (5,100,20,10) on page 2 mapped to page 3 at y=40 becomes (5,40,20,10)
            // on page 3.
            var sourceRect = difference.BoundsRect;
            mapped = new DiffCooridnate(new Rect(sourceRect.X, toY, sourceRect.Width, sourceRect.Height), toPage);
            return true;
        }

        public void Reset()
        {
            // _areaOffset is not cleared here. ResetCompareAreaOffset does that separately.
            _scrollSynchronizer.Reset();
            _comparedArea = null;
        }
    }
}
