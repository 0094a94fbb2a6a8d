/*
 * Keeps one task queue per database name, created lazily by the supplied factory, so that actions
 * for the same database go through the same queue. After Dispose, new actions are dropped and a
 * completed task is returned for them.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server
{
    public class DatabaseTaskQueue
    {
        private readonly Func<ITaskQueue> _taskQueueFactory;
        /// <summary>
        /// Keys are compared case-insensitively, so names differing only in case share one queue.
        /// </summary>
        private readonly ConcurrentDictionary<string, ITaskQueue> _taskQueues = new ConcurrentDictionary<string, ITaskQueue>(StringComparer.InvariantCultureIgnoreCase);
        private bool _stopped = false;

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
            if (_stopped) return Task.CompletedTask;
            // GetOrAdd creates a queue on the first request for a name.
            var taskQueue = _taskQueues.GetOrAdd(databaseName, name => _taskQueueFactory());
            return taskQueue.EnqueueAsync(action, CancellationToken.None);
        }

        public void Dispose()
        {
            _stopped = true;
            foreach (var taskQueue in _taskQueues.Values)
            {
                taskQueue.Dispose();
            }
        }
    }
}
