/*
 * Collects history items for a fixed set of ids and completes a task once every id has arrived.
 * Callers pass batches to TryComplete until it returns true; Task then yields the items gathered
 * from all batches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    internal class HistoryItemTask
    {
        /// <summary>
        /// Ids still pending. Built as a HashSet, so duplicate ids in the constructor count only
        /// once.
        /// </summary>
        private readonly HashSet<Guid> _toLoad;
        private readonly TaskCompletionSource<IEnumerable<INHistoryItem>> _tcs = new TaskCompletionSource<IEnumerable<INHistoryItem>>();
        private readonly List<INHistoryItem> _loaded = new List<INHistoryItem>();

        public HistoryItemTask(IEnumerable<Guid> ids)
        {
            _toLoad = new HashSet<Guid>(ids);
        }

        public Task<IEnumerable<INHistoryItem>> Task
        {
            get { return _tcs.Task; }
        }

        /// <summary>
        /// Only items whose id is still pending are kept, so repeats and unrequested items are
        /// dropped. For ids {A,B}, a batch [A,C] keeps A and returns false, and a later batch [B]
        /// completes with A and B. With no ids, the first call completes at once.
        /// </summary>
        public bool TryComplete(IEnumerable<INHistoryItem> historyItems)
        {
            foreach (var historyItem in historyItems)
            {
                var removed = _toLoad.Remove(historyItem.Id);
                if (removed)
                {
                    _loaded.Add(historyItem);
                }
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
