/*
 * Runs cache-clean jobs one after another on a dedicated worker thread that the constructor
 * starts. Callers add items under a lock on the item list and pulse it; the worker waits on that
 * same monitor while the list is empty, then removes the head and runs the inherited Clean with
 * it. Dispose queues a null item, which ends the worker loop, and then joins the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.VirtualFileSystem;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.LocalCacheCleaner
{
    public class LocalCacheCleanQueue : LocalCacheCleaner, ILocalCacheCleanQueue, IDisposable
    {
        private readonly Func<IFileStorage> _getFileStorage;
        private readonly IPilotStorage _pilotStorage;

        private readonly List<CleanOperationItem> _items = new List<CleanOperationItem>();

        private Thread _thread;
        private bool _disposed;

        public LocalCacheCleanQueue(Func<IFileStorage> getFileStorage, IPilotStorage pilotStorage)
        {
            _getFileStorage = getFileStorage;
            _pilotStorage = pilotStorage;
            Start();
        }

        public void Enqueue(CleanOperationItem item)
        {
            lock (_items)
            {
                _items.Add(item);
                Monitor.Pulse(_items);
            }
        }

        private void Start()
        {
            _thread = new Thread(Processing) { Name = GetType().Name };
            _thread.Start();
        }

        public void Stop()
        {
            lock (_items)
            {
                // Pending items are dropped and the clean in progress is stopped, but the worker
                // thread keeps running and waits for new items.
                _items.Clear();
                StopCurrent();
            }
        }

        private void Processing()
        {
            // The loop ends when a null item reaches the head, which is what Dispose adds.
            for (var item = Peek(); item != null; item = Peek())
            {
                Process(item);
            }
        }

        private void Process(CleanOperationItem item)
        {
            // The head is removed before cleaning starts, so a Stop during Clean finds the list
            // without it.
            Remove(item);
            Clean(_getFileStorage(), _pilotStorage, item.Files, item.Condition, item.DeleteFile);
        }

        public void Remove(CleanOperationItem item)
        {
            lock (_items)
            {
                if (_items.Any())
                {
                    _items.RemoveAt(0);
                }
            }
        }

        private CleanOperationItem Peek()
        {
            lock (_items)
            {
                // Runs in a loop because Monitor.Wait can return while the list is still empty;
                // Enqueue and Dispose both pulse to wake the worker.
                while (_items.Count == 0)
                {
                    Monitor.Wait(_items);
                }
                return _items[0];
            }
        }

        public void Dispose()
        {
            lock (_items)
            {
                if (_disposed) return;

                if (State != CleanState.None)
                {
                    StopCurrent();
                }
                ClearSubscriptions();
                // The null stop signal goes behind any pending items, so those are still cleaned
                // before the worker exits.
                _items.Add(null);
                Monitor.Pulse(_items);
            }
            _disposed = true;
            // Blocks until the worker has drained the queue and returned.
            _thread.Join();
        }
    }
}
