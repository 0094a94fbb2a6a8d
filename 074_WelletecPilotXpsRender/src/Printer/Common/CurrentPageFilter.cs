/*
 * Page filter that accepts only the single zero-based page index given at construction. Equality
 * and hash code both rest on that index, so two filters for the same page compare equal.
 */
using Welletec.Pilot.XpsRender.Properties;
using Welletec.Pilot.XpsRender.TileRender;

namespace Welletec.Pilot.XpsRender.Printer.Common
{
    internal class CurrentPageFilter : IPageFilter
    {
        private readonly int _currentPageIndex;

        public CurrentPageFilter(int currentPageIndex)
        {
            _currentPageIndex = currentPageIndex;
        }

        public bool Accept(int pageIndex)
        {
            return pageIndex == _currentPageIndex;
        }

        /// <summary>
        /// The title shows a one-based number: index 0 gives the CurrentPage resource text followed
        /// by " 1".
        /// </summary>
        public string Title => $"{Resources.CurrentPage} {_currentPageIndex + 1}";

        protected bool Equals(CurrentPageFilter other)
        {
            return _currentPageIndex == other._currentPageIndex;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((CurrentPageFilter) obj);
        }

        public override int GetHashCode()
        {
            return _currentPageIndex;
        }
    }
}
