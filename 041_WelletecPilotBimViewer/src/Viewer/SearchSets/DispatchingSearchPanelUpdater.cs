using System;
using Welletec.Pilot.BimViewer.SDK.Search;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Viewer.SearchSets.SearchPanel;

namespace Welletec.Pilot.BimViewer.Viewer.SearchSets
{
    /// <summary>
    /// Queues the search panel's updates onto the context thread through the dispatcher, so the
    /// update service may report them from any thread.
    /// </summary>
    public class DispatchingSearchPanelUpdater : ISearchPanelUpdater
    {
        private readonly ISearchPanelUpdater _updater;
        private readonly IContextThreadDispatcher _dispatcher;

        public DispatchingSearchPanelUpdater(ISearchPanelUpdater updater, IContextThreadDispatcher dispatcher)
        {
            _updater = updater;
            _dispatcher = dispatcher;
        }

        public void SearchServiceUpdated(IModelSearchServiceEx service)
        {
            RunAsync(() => _updater.SearchServiceUpdated(service));
        }

        public void ModelPartStateUpdated(ModelPartsState state)
        {
            RunAsync(() => _updater.ModelPartStateUpdated(state));
        }

        private void RunAsync(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }
    }
}
