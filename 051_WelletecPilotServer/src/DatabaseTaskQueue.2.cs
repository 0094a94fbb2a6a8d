/*
 * Keeps one task queue per database name, matched case-insensitively, and creates each queue from
 * the factory the first time that name is enqueued. Once Dispose has run, EnqueueAsync returns a
 * completed task without running the action.
 */
using Welletec.Pilot.Core;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public class DatabaseTaskQueue
    {
        private readonly Func<ITaskQueue> _taskQueueFactory;
        private bool _stopped;

        /// <summary>
        /// Because names are compared case-insensitively, "Main" and "main" share a single queue.
        /// </summary>
        private readonly ConcurrentDictionary<string, ITaskQueue> _taskQueues =
            new ConcurrentDictionary<string, ITaskQueue>(StringComparer.InvariantCultureIgnoreCase);

        public DatabaseTaskQueue(Func<ITaskQueue> taskQueueFactory)
        {
            _taskQueueFactory = taskQueueFactory;
        }

        public void RemoveQueue(string databaseName)
        {
            _taskQueues.TryRemove(databaseName, out _);
        }

        public Task EnqueueAsync(string databaseName, Action action)
        {
            if (_stopped)
                return Task.CompletedTask;

            // The factory is used only for names that have no queue yet, and the action is queued
            // without cancellation.
            var taskQueue = _taskQueues.GetOrAdd(databaseName, name => _taskQueueFactory.Invoke());
            return taskQueue.EnqueueAsync(action, CancellationToken.None);
        }

        public void Dispose()
        {
            // The flag is set before the queues are disposed, so later enqueues are dropped rather
            // than starting new queues.
            _stopped = true;
            foreach (var taskQueue in _taskQueues.Values)
                taskQueue.Dispose();
        }
    }
}
