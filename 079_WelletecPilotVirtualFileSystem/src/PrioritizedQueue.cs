/*
 * Runs actions one at a time on a dedicated background thread, taking them from a blocking
 * collection that orders the wrapped calls by their priority value. BeginInvoke enqueues and
 * returns at once. Invoke enqueues and then waits on the call object as a monitor until the worker
 * pulses it after the action ends; when already on the worker thread, it runs the action inline
 * instead. Exceptions from actions go to the exception listener, never back to the caller. The
 * profiler prepares its info on the caller's thread and gets start and completion callbacks on the
 * worker thread.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Welletec.Pilot.Client.ProjectFiles;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem
{
    public class PrioritizedQueue : IPrioritizedQueue
    {
        private readonly IExceptionListener _exceptionListener;
        private readonly IPrioritizedQueueProfiler _profiler;
        private readonly BlockingCollection<CallDeledate> _actions;
        private readonly Thread _thread;

        public PrioritizedQueue(IExceptionListener exceptionListener, IPrioritizedQueueProfiler profiler)
        {
            _exceptionListener = exceptionListener;
            _profiler = profiler;
            _actions = new BlockingCollection<CallDeledate>(new PriorityConsumerProducerCollection<CallDeledate>());
            _thread = new Thread(Processing) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        public void Invoke(Action action, int priority)
        {
            // Running inline is needed here, because waiting on the worker would block the only
            // thread that could pulse the call.
            if (Thread.CurrentThread.ManagedThreadId == _thread.ManagedThreadId)
            {
                action();
                return;
            }

            RunAction(action, priority, true);
        }

        public void BeginInvoke(Action action, int priority)
        {
            RunAction(action, priority, false);
        }

        public int ThreadId => _thread.ManagedThreadId;

        public void Dispose()
        {
            // A second Dispose returns here. The first stops new adds and joins the thread after
            // it has run everything already queued.
            if (_actions.IsAddingCompleted)
                return;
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
                call.Action();
            }
            catch (Exception e)
            {
                _exceptionListener.HandleError(e);
            }
            finally
            {
                // Pulsing in finally releases a waiting Invoke even when the action threw.
                lock (call)
                    Monitor.Pulse(call);
            }
        }

        private bool Enqueue(CallDeledate call)
        {
            if (call == null)
            {
                throw new ArgumentNullException(nameof(call));
            }

            try
            {
                _actions.Add(call);
                return true;
            }
            catch (InvalidOperationException)
            {
                // Once adding has been completed by Dispose, the call is refused here. RunAction
                // then neither runs nor waits for it, and Invoke returns at once.
                return false;
            }
        }
        
        private void RunAction(Action action, int priority, bool sync)
        {
            var call = new CallDeledate(action, priority, _profiler.PrepareInfo(priority));

            // Holding the lock before enqueueing means the worker's lock in Execute can't pulse
            // until Wait has released it, so the signal cannot be lost.
            lock (call)
            {
                if (Enqueue(call) && sync) Monitor.Wait(call);
            }
        }
        
        private class CallDeledate : IComparable<CallDeledate>
        {
            private readonly int _priority;
            public Action Action { get; }
            public object ProfilerInfo { get; }

            public CallDeledate(Action action, int priority, object profilerInfo)
            {
                ProfilerInfo = profilerInfo;
                _priority = priority;
                Action = action;
            }
            
            public int CompareTo(CallDeledate other)
            {
                return _priority.CompareTo(other._priority);
            }
        }
    }
}
