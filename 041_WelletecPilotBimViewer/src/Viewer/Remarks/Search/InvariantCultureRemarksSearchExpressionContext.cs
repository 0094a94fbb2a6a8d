/*
 * Remarks search expression context that differs from its base only by reporting invariant
 * culture; it uses the same repository and search service.
 */
using Welletec.Pilot.BimViewer.Viewer.Remarks.Search;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Viewer.Remarks.Search
{
    internal class InvariantCultureRemarksSearchExpressionContext : RemarksSearchExpressionContext
    {
        #region ctor

        public InvariantCultureRemarksSearchExpressionContext(
            IObjectsRepository repository, 
            ISearchService searchService)
            : base(repository, searchService)
        {
        }

        #endregion

        public override bool IsInvariantCulture => true;
    }
}
