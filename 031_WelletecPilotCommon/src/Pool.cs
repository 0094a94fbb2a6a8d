using System;
using System.Collections.Generic;
using System.Threading;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// When the pool creates its items: all at once, or one at a time on demand.
    /// </summary>
    public enum LoadingMode
    {
        Eager,
        Lazy
    }

    /// <summary>
    /// Which free item Acquire hands out: the longest free one (FIFO) or the latest freed (LIFO).
    /// </summary>
    public enum AccessMode
    {
        FIFO,
        LIFO
    }

    /// <summary>
    /// A fixed number of items shared between users. Acquire waits while all items are out;
    /// Release gives an item back. Dispose disposes the free items that are IDisposable.
    /// </summary>
    public class Pool<T> : IDisposable where T : class
    {
        private readonly Func<Pool<T>, T> _factory;
        private readonly AccessMode _accessMode;
        private readonly SemaphoreSlim _sync;
        private readonly LinkedList<T> _items = new LinkedList<T>();
        private readonly object _locker = new object();
        private bool _isDisposed;

        public Pool(int size, Func<Pool<T>, T> factory, LoadingMode loadingMode, AccessMode accessMode)
        {
            if (size <= 0)
                throw new ArgumentOutOfRangeException(nameof(size), size, "Pool size must be greater than zero");

            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
            _accessMode = accessMode;
            _sync = new SemaphoreSlim(size, size);
            Size = size;

            if (loadingMode == LoadingMode.Eager)
            {
                for (var i = 0; i < size; i++)
                    _items.AddLast(_factory(this));
            }
        }

        public int Size { get; }

        public T Acquire()
        {
            _sync.Wait();
            lock (_locker)
            {
                if (_items.Count > 0)
                {
                    var node = _accessMode == AccessMode.FIFO ? _items.First : _items.Last;
                    _items.Remove(node);
                    return node.Value;
                }
            }

            return _factory(this);
        }

        public void Release(T item)
        {
            lock (_locker)
            {
                if (_isDisposed)
                    return;
                _items.AddLast(item);
            }
            _sync.Release();
        }

        public void Dispose()
        {
            List<T> items;
            lock (_locker)
            {
                if (_isDisposed)
                    return;
                _isDisposed = true;
                items = new List<T>(_items);
                _items.Clear();
            }

            foreach (var item in items)
                (item as IDisposable)?.Dispose();
        }
    }
}
