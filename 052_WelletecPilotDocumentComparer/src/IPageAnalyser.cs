/*
 * Contract for comparing the same number of pages of two XPS documents, optionally within one
 * area, with a switch for text-only comparison.
 */
using Welletec.Pilot.XpsRender.DiffHighlightTool;
using System.Windows;
using System.Windows.Xps.Packaging;


namespace Welletec.Pilot.DocumentComparer
{
    public interface IPageAnalyser
    {
        ComparedDocs GetDifferenceParallel(XpsDocument doc1, XpsDocument doc2, int pageCount, Rect compareRect);

        bool IsTextMode { get; set; }
    }
}
