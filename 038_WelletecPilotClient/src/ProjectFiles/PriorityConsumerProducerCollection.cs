/*
 * Adapts PriorityQueue<T> to IProducerConsumerCollection<T>, so it can be used where that
 * interface is required, such as by BlockingCollection<T>. Only adding, taking and Count work.
 * Each add or take locks the inner queue, and the enumeration, copy and SyncRoot members throw
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.ProjectFiles
{
    class PriorityConsumerProducerCollection<T> : IProducerConsumerCollection<T> where T: IComparable<T>
    {
        readonly PriorityQueue<T> _queue;

        public PriorityConsumerProducerCollection()
        {
            _queue = new PriorityQueue<T>();
        }

        public PriorityConsumerProducerCollection(int capacity)
        {
            _queue = new PriorityQueue<T>(capacity);
        }

        public int Count
        {
            get { return _queue.Count; }
        }

        /// <summary>
        /// Never refuses an item, so it always returns true.
        /// </summary>
        public bool TryAdd(T item)
        {
            lock(_queue)
                _queue.Enqueue(item);

            return true;
        }

        /// <summary>
        /// On an empty queue, item is set to default(T) and false is returned. The count check and
        /// the Dequeue share one lock, so another taker cannot empty the queue between them.
        /// </summary>
        public bool TryTake(out T item)
        {
            lock (_queue)
            {
                if (_queue.Count == 0)
                {
                    item = default(T);
                    return false;
                }
                item = _queue.Dequeue();
            }

            return true;
        }

        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { throw new NotSupportedException();  } }
        public IEnumerator<T> GetEnumerator()
        {
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(T[] array, int index)
        {
            throw new NotSupportedException();
        }

        public T[] ToArray()
        {
            throw new NotSupportedException();
        }
    }
}
