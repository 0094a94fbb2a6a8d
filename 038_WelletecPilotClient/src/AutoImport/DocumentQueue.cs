/*
 * Runs document tasks one at a time, in enqueue order, on a dedicated background thread. The
 * factory turns each enqueued document into a task whose Completed event reports back through the
 * caller's callback. Two events gate the worker: one says the queue holds tasks, the other says no
 * task is running. The next task therefore starts only after the previous one completes. Dispose
 * queues a stop sentinel that ends the worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Welletec.Pilot.Client.AutoImport
{
    using DataModifier = global::Welletec.Pilot.DataModifier;

    public class DocumentQueue : IDocumentQueue, IDisposable
    {
        /// <summary>
        /// Set while the queue holds tasks. The worker resets it after taking the last one.
        /// </summary>
        private readonly ManualResetEvent _tasksAvailableEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signalled so the first task runs at once. It is reset before each task starts and
        /// set again by that task's Completed handler.
        /// </summary>
        private readonly ManualResetEvent _taskProcessingEvent = new ManualResetEvent(true);
        private readonly IProcessDocumentTaskFactory _factory;
        private readonly Queue<IProcessDocumentTask> _tasksQueue = new Queue<IProcessDocumentTask>();
        private readonly Thread _worker;
        private bool _finalized;

        public DocumentQueue(IProcessDocumentTaskFactory factory)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }

            _factory = factory;

            _worker = new Thread(Work) {IsBackground = true, Name = GetType().Name};
            _worker.Start();
        }

        public void EnqueueDocument(DataModifier.DocumentInfo document, ProcessDocumentCompletedCallback processedCallback)
        {
            var task = _factory.Create(document);
            // Declared as null first so the lambda can refer to itself when it unsubscribes.
            EventHandler<ProcessDocumentCompletedEventArgs> onTaskCompleted = null;
            onTaskCompleted = (o, e) =>
            {
                task.Completed -= onTaskCompleted;
                processedCallback(e.Succeed);

                // Releases the worker to start the next queued task.
                _taskProcessingEvent.Set();
            };

            task.Completed += onTaskCompleted;
            EnqueueTask(task);
        }

        private void EnqueueTask(IProcessDocumentTask task)
        {
            lock (_tasksQueue)
            {
                _tasksQueue.Enqueue(task);

                if (!_finalized)
                {
                    _tasksAvailableEvent.Set();
                }
            }
        }

        private void Work()
        {
            while (true)
            {
                _tasksAvailableEvent.WaitOne();
                _taskProcessingEvent.WaitOne();

                lock (_tasksQueue)
                {
                    var task = _tasksQueue.Dequeue();
                    if (task == StopDocumentQueueTask.Instance)
                    {
                        FinalizeDocumentQueue();
                        break;
                    }

                    if (!_tasksQueue.Any())
                    {
                        _tasksAvailableEvent.Reset();
                    }

                    // Start runs while the lock is held, so EnqueueTask calls on other threads
                    // wait until it returns.
                    _taskProcessingEvent.Reset();
                    task.Start();
                }
            }
        }

        private void FinalizeDocumentQueue()
        {
            _finalized = true;
            _taskProcessingEvent.Close();
            _tasksAvailableEvent.Close();
        }

        public void Dispose()
        {
            // Tasks queued before the sentinel still start first. Tasks queued after it are never
            // started, because the worker closes both events and exits.
            EnqueueTask(StopDocumentQueueTask.Instance);
        }
    }
}
