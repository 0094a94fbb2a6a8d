/*
 * Lets code that needs only an IContextThreadDispatcher post actions to the prioritized queue.
 * Each action is queued asynchronously at FsWorkerRequest priority, and the caller does not wait
 * for it.
 */
using System;

namespace Welletec.Pilot.Client.ProjectFiles
{
    /// <summary>
    /// Обеспечение асинхронного вызова действий в потоке виртуального диска
    /// </summary>
    class ContextThreadDispatcherAdapter : IContextThreadDispatcher
    {
        readonly IPrioritizedQueue _queue;

        public ContextThreadDispatcherAdapter(IPrioritizedQueue queue)
        {
            _queue = queue;
        }

        public void BeginInvoke(Action action)
        {
            _queue.BeginInvoke(action, SessionThreadPriority.FsWorkerRequest);
        }
    }
}
