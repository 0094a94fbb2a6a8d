/*
 * Page filter built from a range string typed by the user. PagesPrintOrder.Parse turns the string
 * into page numbers bounded by maxPage, and these are shifted to zero-based indices that Accept
 * checks. Equality and hashing use the raw string, so "1-3" and "1,2,3" compare unequal.
 */
using System.Linq;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Printer.Common
{
    internal class UserPageRangeFilter : IPageFilter
    {
        private readonly int[] _pageIndices;

        public UserPageRangeFilter(string userPageRange, int maxPage)
        {
            Title = userPageRange;
            _pageIndices = PagesPrintOrder.Parse(userPageRange, maxPage);
            // Shifts the one-based numbers in place to zero-based indices, so parsed page 1
            // matches Accept(0).
            for (int i = 0; i < _pageIndices.Length; i++)
            {
                _pageIndices[i]--;
            }
        }

        public bool Accept(int pageIndex)
        {
            return _pageIndices.Contains(pageIndex);
        }

        public string Title { get; }

        protected bool Equals(UserPageRangeFilter other)
        {
            return Title == other.Title;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((UserPageRangeFilter) obj);
        }

        public override int GetHashCode()
        {
            return Title is null ? 0 : Title.GetHashCode();
        }
    }
}
