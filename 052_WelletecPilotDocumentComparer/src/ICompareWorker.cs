using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.XpsRender.Compare;
using Welletec.Pilot.XpsRender.Viewer;

namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// What the compare manager asks of the documents being compared: keeping their scroll, zoom,
    /// areas and page ranges in step, running the comparison and mapping a difference of one
    /// document onto the other.
    /// </summary>
    public interface ICompareWorker
    {
        void SynchronizeScroll(ScrollViewer sender, List<IComparableRender> documentsInComparing);

        void AlignScroll(List<IComparableRender> documentsInComparing);

        void SynchronizeCompareRect(IComparableRender sender, List<IComparableRender> documentsInComparing, RectEventArgs e);

        void ResetCompareAreaOffset();

        void SynchronizeCompareByPages(IComparableRender sender, List<IComparableRender> documentsInComparing);

        void SynchronizeZoom(IComparableRender sender, List<IComparableRender> documentsInComparing, ZoomChangedDirectionWatcherEventArgs e);

        Task<ComparedDocs> CompareAsync(List<IComparableRender> documentsInComparing, CancellationToken token,
            IExceptionListener exceptionInvoker, CompareEngineMode mode, IProgress<CompareProgressInfo> progress = null);

        bool TryMapDifference(IComparableRender source, IComparableRender target, DiffCooridnate difference,
            out DiffCooridnate mapped);

        void Reset();
    }
}
