using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.DocumentComparer.DataStructures;

namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// The result of comparing two documents: the differences of each page of each document, the
    /// differences to navigate (each document's, and both in one list in the order asked for),
    /// and how the pages of one map to the other's.
    /// </summary>
    public class ComparedDocs
    {
        public ComparedDocs(List<DiffResult> doc1, List<DiffResult> doc2,
            DocPointsSortMode sortMode = DocPointsSortMode.SortByDocument)
        {
            Doc1 = doc1;
            Doc2 = doc2;
            Doc1Points = GetPoints(doc1);
            Doc2Points = GetPoints(doc2);
            DocPoints = new LinkedList<DiffCooridnate>(sortMode == DocPointsSortMode.InterleavedByPage
                ? Doc1Points.Select((p, i) => (p, doc: 0, i)).Concat(Doc2Points.Select((p, i) => (p, doc: 1, i)))
                    .OrderBy(x => x.p.PageNumber).ThenBy(x => x.doc).ThenBy(x => x.i).Select(x => x.p)
                : Doc1Points.Concat(Doc2Points));
        }

        public List<DiffResult> Doc1 { get; }

        public List<DiffResult> Doc2 { get; }

        public List<DiffCooridnate> Doc1Points { get; }

        public List<DiffCooridnate> Doc2Points { get; }

        public LinkedList<DiffCooridnate> DocPoints { get; }

        public bool IsIdentical { get; set; }

        public bool IsCompletlyDifferent { get; set; }

        public AlignmentMap Alignment { get; set; } = AlignmentMap.Empty;

        /// <summary>
        /// A page's differences are its text differences, its overlay regions and the bounds of its drawing differences,
        /// top to bottom, then left to right.
        /// </summary>
        private static List<DiffCooridnate> GetPoints(List<DiffResult> pages)
        {
            var points = new List<DiffCooridnate>();
            for (var page = 0; page < pages.Count; page++)
            {
                var rects = new List<Rect>();
                if (pages[page].TextDiff != null)
                    rects.AddRange(pages[page].TextDiff.Select(d => d.UnionRect));
                if (pages[page].OverlayDiffs != null)
                    rects.AddRange(pages[page].OverlayDiffs.Select(d => d.Rect));
                if (pages[page].GeometryDiff != null)
                    rects.AddRange(pages[page].GeometryDiff.Children.Select(g => g.Bounds));
                points.AddRange(rects.Where(r => !r.IsEmpty).OrderBy(r => r.Y).ThenBy(r => r.X)
                    .Select(r => new DiffCooridnate(r, page)));
            }
            return points;
        }
    }
}
