/*
 * Keeps items in a list laid out as a binary min-heap, where index i has children 2i+1 and 2i+2.
 * Enqueue appends and sifts the entry up; Dequeue moves the last entry to the root and sifts it
 * down. Both steps compare through Less, which breaks ties with the sequence number stamped at
 * Enqueue.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.ProjectFiles
{
    /// <summary>
    /// A binary heap: Dequeue gives the smallest item (the smaller the value, the higher the
    /// priority, as the storage queues count it); equal items come out in the order they went in.
    /// Not thread-safe; PriorityConsumerProducerCollection locks around it.
    /// </summary>
    class PriorityQueue<T> where T : IComparable<T>
    {
        private readonly List<(T Item, long Sequence)> _heap;

        /// <summary>
        /// Next sequence number to stamp; it only grows, so stamps are unique.
        /// </summary>
        private long _sequence;

        public PriorityQueue()
        {
            _heap = new List<(T, long)>();
        }

        public PriorityQueue(int capacity)
        {
            _heap = new List<(T, long)>(capacity);
        }

        public int Count => _heap.Count;

        public void Enqueue(T item)
        {
            _heap.Add((item, _sequence++));
            var i = _heap.Count - 1;
            while (i > 0)
            {
                // Parent of i; for example i=5 or i=6 gives 2.
                var parent = (i - 1) / 2;
                if (!Less(i, parent))
                    break;
                Swap(i, parent);
                i = parent;
            }
        }

        public T Dequeue()
        {
            if (_heap.Count == 0)
                throw new InvalidOperationException("The queue is empty");
            var first = _heap[0].Item;
            var last = _heap.Count - 1;
            // With one item, last is 0: the root is copied onto itself, removed, and the loop
            // below exits at once.
            _heap[0] = _heap[last];
            _heap.RemoveAt(last);
            var i = 0;
            while (true)
            {
                var left = 2 * i + 1;
                if (left >= _heap.Count)
                    break;
                // Takes the smaller child, so the one moved up is never larger than its sibling.
                var child = left + 1 < _heap.Count && Less(left + 1, left) ? left + 1 : left;
                if (!Less(child, i))
                    break;
                Swap(i, child);
                i = child;
            }
            return first;
        }

        private bool Less(int a, int b)
        {
            var compared = _heap[a].Item.CompareTo(_heap[b].Item);
            // Unique sequences mean no two entries tie, so the earlier-enqueued item counts as
            // smaller.
            return compared < 0 || compared == 0 && _heap[a].Sequence < _heap[b].Sequence;
        }

        private void Swap(int a, int b)
        {
            (_heap[a], _heap[b]) = (_heap[b], _heap[a]);
        }
    }
}
