/*
 * Runs queued actions one at a time on a single background thread, ordered by an integer priority.
 * A caller either enqueues and returns, or enqueues and blocks on the call object's monitor until
 * the worker pulses it after the action ends. An exception from an action goes to the exception
 * listener, so the worker keeps running and a waiting caller receives no exception. The profiler
 * builds per-call data at enqueue time and is told when each call starts and completes.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.PilotStorage
{
    internal class PrioritizedQueue : IPrioritizedQueue, IDisposable
    {
        private readonly IExceptionListener _exceptionListener;
        private readonly BlockingCollection<CallDeledate> _actions;
        private readonly IVirtualDriveThreadProfiler _profiler = new VirtualDriveThreadProfiler();

        private readonly Thread _thread;

        public PrioritizedQueue(IExceptionListener exceptionListener)
        {
            _exceptionListener = exceptionListener;
            _actions = new BlockingCollection<CallDeledate>(new PriorityConsumerProducerCollection<CallDeledate>());
            _thread = new Thread(Processing) {IsBackground = true, Name = GetType().Name};
            _thread.Start();
        }

        public void Invoke(Action action, int priority)
        {
            // A waiting call made from the worker itself runs inline, because only this thread
            // drains the queue and waiting here would deadlock.
            if (Thread.CurrentThread.ManagedThreadId == _thread.ManagedThreadId)
            {
                action.Invoke();
            }
            else
            {
                RunAction(action, priority, true);
            }
        }

        public void BeginInvoke(Action action, int priority)
        {
            RunAction(action, priority, false);
        }

        public void Dispose()
        {
            // Stops accepting new calls; the worker drains what remains, its consuming loop ends,
            // and Join returns.
            _actions.CompleteAdding();
            _thread.Join();
        }

        private void Processing()
        {
            foreach (var call in _actions.GetConsumingEnumerable())
            {
                _profiler.OnStarted(call.ProfilerInfo);
                Execute(call);
                _profiler.OnCompleted(call.ProfilerInfo);
            }
        }

        private void Execute(CallDeledate call)
        {
            try
            {
                call.Action.Invoke();
            }
            catch (Exception e)
            {
                _exceptionListener.HandleError(e);
            }
            finally
            {
                // Pulsing in finally wakes a waiting caller even if the action threw; for
                // non-waiting calls no thread waits, so the pulse has no effect.
                lock (call)
                {
                    Monitor.Pulse(call);
                }
            }
        }

        private void Enqueue(CallDeledate call)
        {
            if (call == null)
            {
                throw new ArgumentNullException("call");
            }

            _actions.Add(call);
        }

        private void RunAction(Action action, int priority, bool sync)
        {
            var call = new CallDeledate(action, priority, _profiler.PrepareInfo(priority));
            // The lock is taken before enqueueing so the worker cannot pulse before Wait starts.
            // Wait releases the lock, which lets Execute's lock proceed; a pulse sent before Wait
            // would be lost.
            lock (call)
            {
                Enqueue(call);

                if (sync)
                {
                    Monitor.Wait(call);
                }
            }
        }

        private class CallDeledate : IComparable<CallDeledate>
        {
            private readonly int _priority;
            public Action Action { get; private set; }
            public object ProfilerInfo { get; private set; }

            public CallDeledate(Action action, int priority, object profilerInfo)
            {
                ProfilerInfo = profilerInfo;
                _priority = priority;
                Action = action;
            }

            public int CompareTo(CallDeledate other)
            {
                // Compares by priority alone, so calls with equal priority compare as equal.
                return _priority.CompareTo(other._priority);
            }
        }
    }
}
