/*
 * Wraps a server callback for one search definition, holding it through a weak reference so this
 * wrapper does not keep the callback alive; each result batch is copied into a new result object
 * tagged with that definition id and sent to the callback.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    class GeometrySearchServerCallback : IGeometrySearchResponse
    {
        private readonly Guid _searchDefinitionId;
        private readonly WeakReference _callbackRef;

        /// <summary>
        /// True once the callback object has been garbage collected.
        /// </summary>
        public bool IsDead => _callbackRef.Target == null;

        public void UpdateSearchResult(IEnumerable<DGeometrySearchResultInfo> searchResult)
        {
            var callback = _callbackRef.Target as IServerCallback;
            // If the callback has been collected, the results are dropped without notice.
            if (callback == null)
                return;

            var result = new DGeometrySearchResult() { SearchDefinitionId = _searchDefinitionId };
            result.Found.AddRange(searchResult);
            callback.NotifyGeometrySearchResult(result);
        }

        public GeometrySearchServerCallback(Guid searchDefinitionId, IServerCallback callback)
        {
            _searchDefinitionId = searchDefinitionId;
            _callbackRef = new WeakReference(callback);
        }
    }
}
