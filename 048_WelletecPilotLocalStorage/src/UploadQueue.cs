/*
 * Runs one background thread per queue that uploads items one at a time, in order, through the
 * subclass's UploadCore. Enqueue adds an item once and wakes the thread. An item stays at the head
 * until its upload succeeds, or fails for a reason reconnecting could not help. Subclass hooks
 * hear of each addition and removal, and of the queue becoming empty. Stop clears the queue and
 * leaves a null marker that ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.LocalStorage
{
    abstract class UploadQueue<T> where T : class
    {
        private readonly IExceptionListener _exceptionListener;
        private readonly List<T> _items = new List<T>();

        protected UploadQueue(IExceptionListener exceptionListener)
        {
            if (exceptionListener == null) throw new ArgumentNullException("exceptionListener");
            _exceptionListener = exceptionListener;
            // IsBackground lets the process exit without waiting for this thread.
            var thread = new Thread(Processing) { IsBackground = true, Name = GetType().Name };
            thread.Start();
        }

        private void Processing()
        {
            // Peek leaves the item in the list, so a failed item is tried again on the next pass.
            // A null item, left by Stop, ends the loop.
            for (var item = Peek(); item != null; item = Peek())
            {
                Upload(item);
            }
        }

        public void Stop()
        {
            lock (_items)
            {
                _items.Clear();
                _items.Add(null);
                Monitor.Pulse(_items);
            }
        }

        private T Peek()
        {
            lock (_items)
            {
                // Waits on the list's monitor until Enqueue or Stop pulses it.
                while (_items.Count == 0)
                    Monitor.Wait(_items);
                return _items[0];
            }
        }

        private void Upload(T item)
        {
            try
            {
                UploadCore(item);
                Remove(item);
            }
            catch (Exception exception)
            {
                if (exception.ReconnectCouldHelp())
                {
                    // The item stays queued; after five seconds the loop peeks it again and
                    // retries.
                    Thread.Sleep(5000);
                }
                else
                {
                    Remove(item);
                    _exceptionListener.HandleError(exception);
                }
            }
        }

        public void Remove(T item)
        {
            lock (_items)
            {
                _items.Remove(item);
                OnRemoved(item);
                if (_items.Count == 0)
                {
                    OnCleanUp();
                }
            }
        }

        public void Enqueue(T item)
        {
            lock (_items)
            {
                // Contains uses T's equality, so enqueueing an item that is still waiting is
                // ignored.
                if (_items.Contains(item)) return; //already in a queue
                _items.Add(item);
                OnEnqueued(item);
                Monitor.Pulse(_items);
            }
        }

        protected abstract void UploadCore(T item);
        protected abstract void OnEnqueued(T item);
        protected abstract void OnRemoved(T item);
        protected abstract void OnCleanUp();
    }
}
