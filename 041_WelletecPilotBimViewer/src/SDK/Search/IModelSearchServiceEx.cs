/*
 * Extends model search and property provision with SearchEx, which is disposable.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Bim.SDK.Search;
using Welletec.Pilot.Bim.Search.SDK.Searchers;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.BimSearchService;

namespace Welletec.Pilot.BimViewer.SDK.Search {
    public interface IModelSearchServiceEx: IModelSearchService, IModelSearchPropertiesProvider, IDisposable {
        /// <summary>
        /// Takes an extended request, the model part ids to search in and a result count. The
        /// result is a HashSet, so each matching node id appears once.
        /// </summary>
        HashSet<IfcNodeId> SearchEx(SearchSetStateEx searchRequest, IReadOnlyCollection<Guid> modelPartIdsToSearchIn,
            int searchResultCount);
    }
}
