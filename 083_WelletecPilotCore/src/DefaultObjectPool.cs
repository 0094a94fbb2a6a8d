using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Welletec.Pilot.Core
{
    /// <summary>
    /// Retains at most maximumRetained idle objects: one in the fast field, the rest in the queue.
    /// Objects beyond that are disposed on return.
    /// </summary>
    public class DefaultObjectPool<T> : IDisposable where T : class, IDisposable
    {
        private readonly ConcurrentQueue<T> _items = new ConcurrentQueue<T>();
        private readonly Func<T> _factory;

        private readonly int _maxCapacity;
        private int _numItems;
        private T _fastItem;

        public DefaultObjectPool(Func<T> factory, int maximumRetained)
        {
            _factory = factory;
            // With maximumRetained 1 the queue limit is 0, so only the fast field ever holds an
            // item.
            _maxCapacity = maximumRetained - 1;  // -1 because one is added to the fast item field
        }

        protected T Acquire()
        {
            // Check the fast item field first.
            var item = _fastItem;
            // The compare-exchange claims the fast item only if no other thread took it first; on
            // losing the race, fall back to the queue.
            if (item == null || Interlocked.CompareExchange(ref _fastItem, null, item) != item)
            {
                // This path is less common than the fast item field check
                // We did not take _fastItem

                ConcurrentQueue<T> items = _items;

                if (items.TryDequeue(out item))
                {
                    // Keeps the count in step with the queue so ReturnCore's capacity check stays
                    // accurate.
                    Interlocked.Decrement(ref _numItems);
                    return item;
                }

                // No object available, so go get a brand new one
                return _factory();
            }

            // We got the fast item field.
            return item;
        }

        protected void Release(T obj)
        {
            ReturnCore(obj);
        }

        /// <summary>
        /// Returns false when the object was disposed instead of retained.
        /// </summary>
        private protected bool ReturnCore(T obj)
        {
            // Check to see if the fast item field is occupied.
            // If not, we release into the field and are done.
            if (_fastItem != null || Interlocked.CompareExchange(ref _fastItem, obj, null) != null)
            {
                ConcurrentQueue<T> items = _items;

                // The fast item field was occupied. So queue
                // the object into the concurrent queue if there
                // is enough space
                if (Interlocked.Increment(ref _numItems) <= _maxCapacity)
                {
                    items.Enqueue(obj);

                    return true;
                }

                // No room, clean up the count and dispose the object.
                Interlocked.Decrement(ref _numItems);

                obj.Dispose();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only idle objects are disposed; objects currently acquired stay with their callers.
        /// </summary>
        public void Dispose()
        {
            _fastItem?.Dispose();

            while (_items.TryDequeue(out var item))
            {
                item.Dispose();
            }
        }
    }
}
