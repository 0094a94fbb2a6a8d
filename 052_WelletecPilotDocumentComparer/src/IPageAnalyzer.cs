using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// Compares the pages of two documents (all, or the one-based page numbers given for each
    /// side) within an area, with cancellation and progress.
    /// </summary>
    public interface IPageAnalyzer
    {
        Task<ComparedDocs> GetDifferenceParallelAsync(DocumentContext doc1, DocumentContext doc2,
            CompareEngineMode mode, CompareArea area, int[] leftPages, int[] rightPages,
            CancellationToken cancellationToken, IProgress<CompareProgressInfo> progress);
    }
}
