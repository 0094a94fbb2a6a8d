/*
 * Wraps another geometry search listener so that search result updates reach it through a context
 * thread dispatcher, not on the caller's thread. The caller returns as soon as the call is queued.
 */
using System;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Data
{
    public class DispatchingGeometrySearchListener : IGeometrySearchListener
    {
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IGeometrySearchListener _listener;

        public DispatchingGeometrySearchListener(IContextThreadDispatcher dispatcher, IGeometrySearchListener listener)
        {
            _dispatcher = dispatcher;
            _listener = listener;
        }

        public void UpdateSearchResult(Guid searchDefinitionId, System.Collections.Generic.IEnumerable<DataClasses.INGeometrySearchResultInfo> found)
        {
            // The lambda captures the found sequence itself, not a copy of it.
            _dispatcher.BeginInvoke(() => _listener.UpdateSearchResult(searchDefinitionId, found));
        }
    }
}
