/*
 * Runs queued actions one at a time on a single background thread, keeping a first-in-first-out
 * queue for each person id. The sorted dictionary is both the shared state and the monitor:
 * Enqueue and Dispose add items under its lock and pulse it, and the worker waits on it in
 * Dequeue. Dequeue always takes from the smallest key, so one person's items run in the order they
 * were added, but a lower person id is drained before a higher one. Unregister takes a person's
 * pending items out before they can run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class NotifierQueue : INotifierQueue, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(NotifierQueue));
        /// <summary>
        /// Maps each person id to that person's pending items. A key is removed as soon as its
        /// queue empties, so a count of zero means nothing is pending.
        /// </summary>
        private readonly SortedDictionary<int, Queue<QueueItem>> _queue = new SortedDictionary<int, Queue<QueueItem>>();
        private readonly Thread _thread;

        public NotifierQueue()
        {
            _thread = new Thread(Processing) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        public void Enqueue(int personId, DNotificationChangeset notification, Action action)
        {
            lock (_queue)
            {
                EnqueueItem(personId, new QueueItem(action, notification));
                Monitor.Pulse(_queue);
            }
        }

        public IEnumerable<DNotificationChangeset> Unregister(int personId)
        {
            lock (_queue)
            {
                if (_queue.TryGetValue(personId, out var queue))
                {
                    _queue.Remove(personId);
                    // Only items that carry a notification are returned; entries queued with a
                    // null notification are dropped along with the queue.
                    return queue.Select(x => x.Notification).Where(x => x != null).ToList();
                }

                return Array.Empty<DNotificationChangeset>();
            }
        }

        public void Dispose()
        {
            lock (_queue)
            {
                // A null item under int.MaxValue sorts after every other key, so the worker first
                // runs every item under a lower key and then stops when Dequeue hands back the
                // null.
                EnqueueItem(int.MaxValue, null); // останавливаем обработку очереди
                Monitor.Pulse(_queue);
            }

            _thread.Join();
        }

        private void Processing()
        {
            // The loop ends only when it reaches the null sentinel queued by Dispose.
            for (var item = Dequeue(); item != null; item = Dequeue())
            {
                try
                {
                    item.Action.Invoke();
                }
                catch (Exception e)
                {
                    // A failing action is logged and the loop goes on, so one bad item does not
                    // stop the worker.
                    Logger.Error(e);
                }
            }
        }

        private QueueItem Dequeue()
        {
            lock (_queue)
            {
                // Wait releases the lock while blocked, so producers can enqueue in the meantime;
                // the loop checks the count again after every wake-up.
                while (_queue.Count == 0)
                {
                    Monitor.Wait(_queue);
                }

                // Example: with keys 3 and 7 queued, person 3's oldest item is returned, and key 3
                // is removed once its queue is empty, so person 7's items come next.
                var pair = _queue.First();
                var result = pair.Value.Dequeue();
                if (!pair.Value.Any())
                {
                    _queue.Remove(pair.Key);
                }

                return result;
            }
        }

        /// <summary>
        /// The caller must hold the lock on _queue.
        /// </summary>
        private void EnqueueItem(int personId, QueueItem item)
        {
            if (!_queue.TryGetValue(personId, out var queue))
            {
                queue = new Queue<QueueItem>();
                _queue[personId] = queue;
            }

            queue.Enqueue(item);
        }

        private class QueueItem
        {
            public Action Action { get; private set; }
            public DNotificationChangeset Notification { get; private set; }

            public QueueItem(Action action, DNotificationChangeset notification)
            {
                Action = action;
                Notification = notification;
            }
        }
    }
}
