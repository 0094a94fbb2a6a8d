using System;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.BimViewer.Data;
using IExceptionListener = Welletec.Pilot.Common.IExceptionListener;

namespace Welletec.Pilot.BimViewer
{
    // Producer/Consumer Queue
    internal class PcQueue
    {
        private readonly IExceptionListener _exceptionListener;
        private readonly object _locker;
        private readonly Thread[] _workers;
        private readonly Queue<Action> _itemQ;

        /// <summary>
        /// Threads start at once and are foreground by default, so they keep the process alive
        /// until Stop ends them.
        /// </summary>
        public PcQueue(int workerCount, IExceptionListener exceptionListener)
        {
            _locker = new object();
            _workers = new Thread[workerCount];
            _itemQ = new Queue<Action>();

            _exceptionListener = exceptionListener;

            // Create and start a separate thread for each worker
            for (var i = 0; i < workerCount; i++)
                (_workers[i] = new Thread(Consume)).Start();
        }

        /// <summary>
        /// Nulls go in behind pending work, so queued items run before workers exit. Items enqueued
        /// after Stop may never run.
        /// </summary>
        public void Stop(bool waitForWorkers)
        {
            // Enqueue one null item per worker to make each exit.
            foreach (var worker in _workers)
                Enqueue(null);

            // Wait for workers to finish
            if (waitForWorkers)
                foreach (var worker in _workers)
                    worker.Join();
        }

        /// <summary>
        /// A null item is the exit signal and stops exactly one worker.
        /// </summary>
        public void Enqueue(Action item)
        {
            lock (_locker)
            {
                _itemQ.Enqueue(item);               // We must pulse because we're
                Monitor.Pulse(_locker);             // changing a blocking condition.
            }
        }

        private void Consume()
        {
            while (true)                                // Keep consuming until
            {                                           // told otherwise.
                Action item;
                lock (_locker)
                {
                    // A loop rather than a single check, because another worker may take the item
                    // before this one wakes.
                    while (_itemQ.Count == 0)
                        Monitor.Wait(_locker);

                    item = _itemQ.Dequeue();
                }

                if (item == null)
                    return;         // This signals our exit.

                // Runs outside the lock so other workers can dequeue meanwhile.
                Execute(item);
            }
        }

        private void Execute(Action action)
        {
            try
            {
                action();           // Run task.
            }
            catch (Exception ex)
            {
                // Exceptions go to the listener so the worker survives. An exception thrown by the
                // listener itself is not caught here.
                _exceptionListener.HandleError(ex);
            }
        }
    }
}
