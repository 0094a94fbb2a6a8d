/*
 * Runs actions one by one on a single dedicated background thread named after the runtime type.
 * Subclasses add work through the protected Enqueue, and Start must be called once to begin. The
 * worker looks at the head of the queue, executes that action and only then dequeues it; a null
 * entry ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Core
{
    public class ThreadQueue
    {
        private readonly Thread _thread;
        protected readonly IExceptionListener _exceptionListener;
        protected readonly Queue<Action> _queue = new Queue<Action>();

        protected ThreadQueue(IExceptionListener exceptionListener)
        {
            if (exceptionListener == null)
                throw new ArgumentNullException(nameof(exceptionListener));

            _exceptionListener = exceptionListener;
            _thread = new Thread(Processing)
            {
                IsBackground = true,
                Name = GetType().Name
            };
        }

        public void Start()
        {
            _thread.Start();
        }

        public void Stop()
        {
            lock (_queue)
            {
                _queue.Clear();
                // Clearing first discards pending work. The null left at the head makes Remove
                // skip it and makes Peek return null, which ends Processing.
                _queue.Enqueue(null);
                Monitor.Pulse(_queue);
            }
        }

        private void Processing()
        {
            for (var action = Peek(); action != null; action = Peek())
            {
                if (Execute(action))
                    Remove(action);
            }
        }

        private void Remove(Action action)
        {
            lock (_queue)
            {
                if (_queue.Count == 0) return;
                // Dequeues only if the executed action is still at the head, because Stop may have
                // replaced it while it ran.
                if (_queue.Peek() == action) _queue.Dequeue();
            }
        }

        private Action Peek()
        {
            lock (_queue)
            {
                while (_queue.Count == 0) Monitor.Wait(_queue);
                return _queue.Peek();
            }
        }

        /// <summary>
        /// Returning false leaves the action at the head, so the loop runs it again. This base
        /// version always returns true and passes any exception to the listener.
        /// </summary>
        protected virtual bool Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                _exceptionListener.HandleError(ex);
            }

            return true;
        }

        protected void Enqueue(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
                Monitor.Pulse(_queue);
            }
        }
    }
}
