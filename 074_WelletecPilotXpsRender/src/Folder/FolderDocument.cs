/*
 * Models a folder as one continuous page sequence built from several files. Each part records
 * where its pages start in the whole sequence, along with its page sizes and outline. The folder
 * concatenates all the parts' sizes in order. FindPart maps a global page index back to its part
 * by binary search. This relies on parts being ordered by FirstPage, with contiguous ranges that
 * do not overlap.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Folder
{
    public class FolderDocumentPart
    {
        public FolderDocumentPart(string filePath, DocumentKind kind, int firstPage,
            IReadOnlyList<Size> pageSizes, IReadOnlyList<OutlineItem> outline)
        {
            FilePath = filePath;
            Kind = kind;
            FirstPage = firstPage;
            PageSizes = pageSizes;
            Outline = outline;
        }

        public string FilePath { get; }
        public DocumentKind Kind { get; }
        public int FirstPage { get; }
        public IReadOnlyList<Size> PageSizes { get; }
        public IReadOnlyList<OutlineItem> Outline { get; }

        public int PageCount => PageSizes.Count;
    }

    public class FolderDocument
    {
        public FolderDocument(string folderPath, IReadOnlyList<FolderDocumentPart> parts)
        {
            FolderPath = folderPath;
            Parts = parts;
            // The sizes are concatenated in part order, so index i of PageSizes is global page i.
            PageSizes = parts.SelectMany(part => part.PageSizes).ToList();
        }

        public string FolderPath { get; }
        public IReadOnlyList<FolderDocumentPart> Parts { get; }
        public IReadOnlyList<Size> PageSizes { get; }

        public int PageCount => PageSizes.Count;

        public FolderDocumentPart FindPart(int page)
        {
            var low = 0;
            var high = Parts.Count - 1;
            while (low <= high)
            {
                // Example: with parts at FirstPage 0 (3 pages) and FirstPage 3 (5 pages), page 4
                // first hits middle 0. Since 4 >= 3, low becomes 1, and middle 1 covers pages
                // 3..7, so the second part is returned.
                var middle = (low + high) / 2;
                var part = Parts[middle];
                if (page < part.FirstPage)
                {
                    high = middle - 1;
                }
                else if (page >= part.FirstPage + part.PageCount)
                {
                    low = middle + 1;
                }
                else
                {
                    return part;
                }
            }
            // Returns null for a negative page, a page past the last part, or a folder with no
            // parts.
            return null;
        }
    }
}
