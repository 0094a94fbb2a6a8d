/*
 * Wraps an already-built read-only list of fixed pages so callers can read a page count and fetch
 * pages by index through IFixedPageList.
 */
using System.Collections.Generic;
using System.Windows.Documents;

namespace Welletec.Pilot.XpsRender.RenderToImage
{
    public class FixedPageList : IFixedPageList
    {
        private readonly IReadOnlyList<FixedPage> _fixedPages;

        public FixedPageList(IReadOnlyList<FixedPage> fixedPages)
        {
            // Stores the reference rather than a copy.
            _fixedPages = fixedPages;
        }

        #region  IFixedPageList 
        public int PageCount
        {
            get { return _fixedPages.Count; }
        }

        public FixedPage GetPage(int pageIndex)
        {
            // There is no range check here, so out-of-range indexes are left to the underlying
            // list.
            return _fixedPages[pageIndex];
        }
        #endregion
    }
}
