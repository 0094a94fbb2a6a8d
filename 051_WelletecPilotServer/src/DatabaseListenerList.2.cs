/*
 * Fans database events out to subscribed listeners on one background worker thread, so
 * NotifyChanged and NotifyIndexingStateChanged only enqueue an action and return. The _queue
 * object also serves as the monitor. Notifiers pulse it after enqueueing, and the worker drains
 * the queue and waits on it when it is empty. StartProcessing and Dispose take the same lock to
 * coordinate start and stop. Events enqueued before StartProcessing stay in the queue until the
 * worker starts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;

namespace Welletec.Pilot.Server
{
    class DatabaseListenerList : IDatabaseListener, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseListenerList));
        private readonly Thread _workerThread;
        private volatile bool _stopRequested;
        private bool _started;
        private readonly List<IDatabaseListener> _listeners = new List<IDatabaseListener>();
        private readonly ConcurrentQueue<Action<IDatabaseListener>> _queue = new ConcurrentQueue<Action<IDatabaseListener>>();

        public DatabaseListenerList()
        {
            _workerThread = new Thread(Processing) { IsBackground = true, Name = GetType().Name };
        }

        public void StartProcessing()
        {
            lock (_queue)
            {
                // Starting happens at most once: a second call, or a call after Dispose, does
                // nothing, since a Thread can be started only once.
                if (_started || _stopRequested)
                {
                    return;
                }
                _started = true;

                _workerThread.Start();
            }
        }

        public void Subscribe(IDatabaseListener listener)
        {
            lock (_listeners)
            {
                _listeners.Add(listener);
            }
        }

        public void NotifyChanged(string databaseName)
        {
            // The lambda captures the arguments, so each listener later receives the same call on
            // the worker thread.
            _queue.Enqueue(l => l.NotifyChanged(databaseName));

            lock (_queue)
            {
                Monitor.Pulse(_queue);
            }
        }

        public void NotifyIndexingStateChanged(string databaseName, ushort percent)
        {
            _queue.Enqueue(l => l.NotifyIndexingStateChanged(databaseName, percent));
            lock (_queue)
            {
                Monitor.Pulse(_queue);
            }
        }

        public void UnsubscribeAll()
        {
            lock (_listeners)
            {
                _listeners.Clear();
            }
        }

        private void Processing()
        {
            while (!_stopRequested)
            {
                while (_queue.TryDequeue(out var action))
                {
                    try
                    {
                        List<IDatabaseListener> listeners;
                        lock (_listeners)
                        {
                            // A snapshot is taken under the lock, so listeners can be added or
                            // cleared while the action runs without breaking the iteration.
                            listeners = _listeners.ToList();
                        }
                        // An exception from one listener skips the remaining listeners for this
                        // action; it is logged below and the loop moves on to the next queued
                        // action.
                        listeners.ForEach(action);
                    }
                    catch (WorkerProcessingCancelledException)
                    {
                        return;
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                }

                lock (_queue)
                {
                    // Rechecked under the lock so a stop or an event signalled after the drain does
                    // not leave the worker waiting forever.
                    if (!_stopRequested && _queue.IsEmpty)
                    {
                        Monitor.Wait(_queue);
                    }
                }
            }
        }

        class WorkerProcessingCancelledException : Exception { }

        public void Dispose()
        {
            bool isRunning;
            lock (_queue)
            {
                _stopRequested = true;
                // Only a started worker is joined, because Thread.Join throws on a thread that was
                // never started.
                isRunning = _started;
                Monitor.Pulse(_queue);
            }

            if (isRunning)
            {
                // Blocks until the worker has left its loop, so no listener is called after the
                // list is cleared below.
                _workerThread.Join();
            }

            lock (_listeners)
            {
                _listeners.Clear();
            }
        }
    }
}
