using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.XpsRender.Printer.Common
{
    /// <summary>
    /// Page ranges as the user types them for printing, excluding or skipping numbering: one-based
    /// page numbers and ranges separated by commas, spaces ignored, e.g. "1-3, 7, 10-8". A range
    /// written high to low runs backwards; the order written is the order given back.
    /// </summary>
    public static class PagesPrintOrder
    {
        /// <summary>
        /// Whether every item is a page or a range of pages within 1..pageCount.
        /// </summary>
        public static bool Validate(string ranges, int pageCount)
        {
            return TryParse(ranges, pageCount, out _);
        }

        /// <summary>
        /// The pages the ranges name, in the order written; none when the ranges are empty or do not
        /// validate against pageCount.
        /// </summary>
        public static int[] Parse(string ranges, int pageCount)
        {
            return TryParse(ranges, pageCount, out var pages) ? pages : new int[0];
        }

        /// <summary>
        /// As Parse, for pages numbered from firstPage on (the barcode writer counts them from 1):
        /// the ranges name pages firstPage..firstPage + pageCount - 1, none when one lies outside.
        /// </summary>
        public static int[] Parse(string ranges, int pageCount, int firstPage)
        {
            var pages = Parse(ranges, pageCount + firstPage - 1);
            return pages.All(page => page >= firstPage) ? pages : new int[0];
        }

        /// <summary>
        /// The pages from..to, both included.
        /// </summary>
        public static int[] IntArray(int from, int to)
        {
            return to < from ? new int[0] : Enumerable.Range(from, to - from + 1).ToArray();
        }

        private static bool TryParse(string ranges, int pageCount, out int[] pages)
        {
            pages = null;
            if (string.IsNullOrWhiteSpace(ranges))
                return false;

            var result = new List<int>();
            foreach (var item in ranges.Replace(" ", string.Empty).Split(','))
            {
                var bounds = item.Split('-');
                if (bounds.Length > 2 || !bounds.All(b => b.Length > 0 && b.All(char.IsDigit)))
                    return false;
                if (!int.TryParse(bounds[0], out var first) || !int.TryParse(bounds[bounds.Length - 1], out var last))
                    return false;
                if (first < 1 || last < 1 || first > pageCount || last > pageCount)
                    return false;
                result.AddRange(first <= last ? IntArray(first, last) : IntArray(last, first).Reverse());
            }

            pages = result.ToArray();
            return true;
        }
    }
}
