using System.Windows;

namespace Welletec.Pilot.DocumentComparer
{
    /// <summary>
    /// The part of the pages to compare: an area on the left document's pages and its pair on
    /// the right's, and the page the pair was drawn on (null when the areas hold on every page).
    /// Empty areas mean whole pages.
    /// </summary>
    public class CompareArea
    {
        public static readonly CompareArea None = new CompareArea(Rect.Empty, Rect.Empty, null);

        public CompareArea(Rect left, Rect right, int? pairIndex)
        {
            Left = left;
            Right = right;
            PairIndex = pairIndex;
        }

        public Rect Left { get; }

        public Rect Right { get; }

        public int? PairIndex { get; }

        public bool IsEmpty => Left.IsEmpty || Right.IsEmpty;

        /// <summary>
        /// One area that stands on both sides, on every page.
        /// </summary>
        public static CompareArea Same(Rect area)
        {
            return new CompareArea(area, area, null);
        }
    }
}
