/*
 * Gathers history items as they arrive in batches until every requested id has been seen, then
 * completes a task with the gathered items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Data
{
    internal class HistoryItemTask
    {
        private readonly HashSet<Guid> _toLoad;
        private readonly TaskCompletionSource<IEnumerable<INHistoryItem>> _tcs = new TaskCompletionSource<IEnumerable<INHistoryItem>>();
        private readonly List<INHistoryItem> _loaded = new List<INHistoryItem>();

        public HistoryItemTask(IEnumerable<Guid> ids)
        {
            _toLoad = new HashSet<Guid>(ids);
        }

        public Task<IEnumerable<INHistoryItem>> Task { get { return _tcs.Task; } }

        /// <summary>
        /// Ignores items whose ids were not requested or were already received, and returns true
        /// only on the call that completes the task. An empty id set completes on the first call,
        /// even with no items. Calling again after true would make SetResult throw, so callers stop
        /// at that point.
        /// </summary>
        public bool TryComplete(IEnumerable<INHistoryItem> historyItems)
        {
            foreach (var historyItem in historyItems)
            {
                if (_toLoad.Remove(historyItem.Id))
                    _loaded.Add(historyItem);
            }

            if (!_toLoad.Any())
            {
                _tcs.SetResult(_loaded);
                return true;
            }

            return false;
        }
    }
}
