/*
 * Forwards geometry search results to the wrapped listener by queuing the call on the dispatcher,
 * so the listener receives them later in the dispatcher's context. Neither argument is checked
 * here.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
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

        public void UpdateSearchResult(Guid searchDefinitionId, IEnumerable<INGeometrySearchResultInfo> found)
        {
            // The found sequence is captured as given. If it is lazy, it is enumerated only when
            // the queued call runs.
            _dispatcher.BeginInvoke(() => _listener.UpdateSearchResult(searchDefinitionId, found));
        }
    }
}
