using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data
{
    /// <summary>
    /// Queues relation updates onto the context thread through the dispatcher; calls are
    /// fire-and-forget and give no result to the caller.
    /// </summary>
    public class DispatchingRelationsUpdater : IRelationsUpdater, IDisposable
    {
        private IRelationsUpdater _updater;
        private IContextThreadDispatcher _dispatcher;

        public DispatchingRelationsUpdater(IRelationsUpdater updater, IContextThreadDispatcher dispatcher)
        {
            _updater = updater;
            _dispatcher = dispatcher;
        }

        public void AddOrUpdateRelations(IModelPartInfo modelPartInfo, IReadOnlyList<IDataObject> remarks)
        {
            // The updater is read when the action runs, so an action still queued when Dispose
            // runs does nothing.
            RunAsync(() => _updater?.AddOrUpdateRelations(modelPartInfo, remarks));
        }

        public void DeleteRelations(IModelPartInfo modelPartInfo, IReadOnlyList<Guid> remarks)
        {
            RunAsync(() => _updater?.DeleteRelations(modelPartInfo, remarks));
        }

        private void RunAsync(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Only drops the references; actions already queued then do nothing, and any call made
        /// after this throws because _dispatcher is null.
        /// </summary>
        public void Dispose()
        {
            _updater = null;
            _dispatcher = null;
        }
    }
}
