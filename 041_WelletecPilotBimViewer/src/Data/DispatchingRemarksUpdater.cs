/*
 * Posts remark additions, deletions and clean-ups to a context-thread dispatcher with BeginInvoke,
 * so an IRemarksUpdater applies them later on that thread in queue order.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data
{
    public class DispatchingRemarksUpdater : IRemarksUpdater, IDisposable
    {
        private IRemarksUpdater _updater;
        private IContextThreadDispatcher _dispatcher;

        public DispatchingRemarksUpdater(IRemarksUpdater updater, IContextThreadDispatcher dispatcher)
        {
            _updater = updater;
            _dispatcher = dispatcher;
        }

        public void AddOrUpdateRemarks(IModelPartInfo modelPartInfo, IReadOnlyList<IDataObject> remarks)
        {
            // _updater is read when the queued action runs, not when it is queued, so actions
            // still waiting when Dispose runs do nothing.
            RunAsync(() => _updater?.AddOrUpdateRemarks(modelPartInfo, remarks));
        }

        public void DeleteRemarks(IModelPartInfo modelPartInfo, IReadOnlyList<Guid> remarks)
        {
            RunAsync(() => _updater?.DeleteRemarks(modelPartInfo, remarks));
        }

        private void RunAsync(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// Only clears both references; queued actions then do nothing, and any later call throws a
        /// NullReferenceException because _dispatcher is null.
        /// </summary>
        public void Dispose()
        {
            _updater = null;
            _dispatcher = null;
        }

        public void CleanRemarks(IEnumerable<IfcNodeId> nodesUnloaded)
        {
            RunAsync(() => _updater?.CleanRemarks(nodesUnloaded));
        }
    }
}
