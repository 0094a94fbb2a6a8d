/*
 * Runs queued actions one at a time on a single background thread, grouping them into per-person
 * FIFO queues held in a dictionary sorted by person id. Enqueue adds an item and wakes the thread.
 * Dequeue always takes the next item of the lowest person id that has work, so order is kept
 * within one person but not across persons. Unregister removes a person's pending items and hands
 * back their notifications. Dispose appends a null item under int.MaxValue, which ends the
 * processing loop once it is reached, and then waits for the thread to exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.Server
{
    internal class NotifierQueue : INotifierQueue, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(NotifierQueue));
        private readonly Thread _thread;
        /// <summary>
        /// Also serves as the lock and Monitor object for every method. An emptied personal queue
        /// is removed at once, so Count == 0 means there is no work at all.
        /// </summary>
        private readonly SortedDictionary<int, Queue<QueueItem>> _queue = new SortedDictionary<int, Queue<QueueItem>>();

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
                if (_queue.TryGetValue(personId, out var personQueue))
                {
                    _queue.Remove(personId);
                    // The removed actions never run; only their non-null notifications are
                    // returned.
                    return personQueue.Select(x => x.Notification).Where(x => x != null).ToList();
                }
            }
            return Array.Empty<DNotificationChangeset>();
        }

        public void Dispose()
        {
            lock (_queue)
            {
                EnqueueItem(int.MaxValue, null);
                Monitor.Pulse(_queue);
            }
            _thread.Join();
        }

        private void Processing()
        {
            // A null item, which only Dispose enqueues, ends the loop. An exception from an action
            // is logged and the next item still runs.
            for (var item = Dequeue(); item != null; item = Dequeue())
            {
                try
                {
                    item.Action();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }
        }

        private QueueItem Dequeue()
        {
            lock (_queue)
            {
                while (_queue.Count == 0)
                {
                    Monitor.Wait(_queue);
                }

                // First() on a SortedDictionary gives the smallest key, e.g. with queues for
                // persons 3 and 7, all of person 3's items go first.
                var personQueue = _queue.First();
                // личная очередь пользователя
                var result = personQueue.Value.Dequeue();
                if (!personQueue.Value.Any())
                {
                    _queue.Remove(personQueue.Key);
                }

                return result;
            }
        }

        private void EnqueueItem(int personId, QueueItem item)
        {
            if (!_queue.TryGetValue(personId, out Queue<QueueItem> personalQueue))
            {
                personalQueue = new Queue<QueueItem>();
                _queue[personId] = personalQueue;
            }

            personalQueue.Enqueue(item);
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
