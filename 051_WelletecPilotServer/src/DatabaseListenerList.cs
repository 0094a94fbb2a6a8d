/*
 * Runs database-event notifications for all subscribed listeners on one background thread, away
 * from the caller. Each notify call queues an action and pulses the queue's monitor. The worker
 * takes actions in FIFO order and applies each one to a snapshot of the listener list. Events
 * raised before StartProcessing stay queued until the thread starts, and Dispose stops and joins
 * the thread.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Класс обработки списка подписчиков событий от баз данных
    /// </summary>
    class DatabaseListenerList : IDatabaseListener, IDisposable
    {
        static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseListenerList));
        class WorkerProcessingCancelledException : Exception { }

        /// <summary>
        /// The thread is created but not started here, because a Thread may be started only once;
        /// StartProcessing guards that with _started.
        /// </summary>
        private readonly Thread _workerThread;
        /// <summary>
        /// Volatile because the worker reads it outside the lock in its loop condition.
        /// </summary>
        private volatile bool _stopRequested;
        private bool _started;
        private readonly List<IDatabaseListener> _listeners = new List<IDatabaseListener>();
        private readonly ConcurrentQueue<Action<IDatabaseListener>> _queue = new ConcurrentQueue<Action<IDatabaseListener>>();

        public DatabaseListenerList()
        {
            _workerThread = new Thread(Processing) { IsBackground = true, Name = GetType().Name };
        }

        // Нужен, когда обработчики зависят друг от друга
        public void StartProcessing()
        {
            lock (_queue)
            {
                // Makes the call idempotent and refuses to start a thread that Dispose has already
                // stopped.
                if (_started || _stopRequested) 
                    return;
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

        // чтобы эти действия не блокировали основную работу сервера
        public void NotifyChanged(string databaseName)
        {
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

        // Returns once the listeners have handled the notices queued before the call (a detach
        // removes the database only then). Not waited for before StartProcessing, after Dispose or
        // on the worker itself.
        public void WaitProcessed()
        {
            var processed = new ManualResetEventSlim();
            lock (_queue)
            {
                // Returns at once when no worker will run the marker: processing was never
                // started, a stop was requested, or the caller is the worker itself, which would
                // otherwise block on its own queue.
                if (!_started || _stopRequested || Thread.CurrentThread == _workerThread)
                    return;
                // The marker sits behind every action already queued, so the event is set only
                // after the worker has applied those earlier actions.
                _queue.Enqueue(l => processed.Set());
                Monitor.Pulse(_queue);
            }
            processed.Wait();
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
                            listeners = _listeners.ToList();
                        }
                        listeners.ForEach(action);
                    }
                    catch (WorkerProcessingCancelledException)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        // An exception from one listener ends that action for the remaining
                        // listeners in the snapshot, but the worker logs it and goes on to the
                        // next action.
                        Logger.Error(ex);
                    }
                }

                lock (_queue)
                {
                    // Checking for an empty queue under the lock closes the gap with the notify
                    // methods, which enqueue and then pulse under the same lock, so a wake-up is
                    // not lost.
                    if (!_stopRequested && _queue.IsEmpty) 
                        Monitor.Wait(_queue);
                }
            }
        }

        public void Dispose()
        {
            var doJoin = false;
            lock (_queue)
            {
                _stopRequested = true;
                doJoin = _started;
                Monitor.Pulse(_queue);
            }
            // Joining waits for the worker to leave its loop before the listeners are cleared; a
            // thread that was never started is not joined.
            if (doJoin) _workerThread.Join();
            lock (_listeners)
            {
                _listeners.Clear();
            }
        }
    }
}
