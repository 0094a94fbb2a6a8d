/*
 * Implements the generic and non-generic list contracts and ITreeNodesCollection over one inner
 * list. Placement, replacement and removal are left to derived classes through the abstract Add,
 * Insert, RemoveAt and indexer. Remove and the object-typed members route into those abstract
 * members, so a derived class's parent bookkeeping and change notifications apply to every path
 * except Clear, which does its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Welletec.Pilot.Theme.Controls
{
    /// <summary>
    /// Base of the node collections: the derived collections decide where a node goes (Add,
    /// Insert), set its Parent and raise the change; the rest of the list works on the inner list.
    /// </summary>
    public abstract class TreeNodesCollectionBase<T> : ITreeNodesCollection<T>, IList<T>, IList where T : class, ITreeNode
    {
        /// <summary>
        /// Derived classes change this list directly and are responsible for keeping Parent links
        /// and notifications in step with it.
        /// </summary>
        protected readonly List<T> _innerList = new List<T>();

        protected TreeNodesCollectionBase(T parent)
        {
            Parent = parent;
        }

        public T Parent { get; }

        public int Count => _innerList.Count;

        public bool IsReadOnly => false;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected void NotifyOfCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Adds the node where the collection keeps it and returns its index.
        /// </summary>
        public abstract int Add(T item);

        public abstract void Insert(int index, T item);

        public abstract void RemoveAt(int index);

        public abstract T this[int index] { get; set; }

        public int IndexOf(T item)
        {
            return _innerList.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return _innerList.Contains(item);
        }

        public bool Remove(T item)
        {
            // Goes through the abstract RemoveAt so the derived class's removal rules apply; a
            // node not in the list returns false without change.
            var index = IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        /// <summary>
        /// Removes every node; the nodes lose their parent and observers get one Reset.
        /// </summary>
        public void Clear()
        {
            // Bypasses RemoveAt, so derived removal logic does not run, and observers must rescan
            // after the Reset since it lists no removed nodes.
            foreach (var item in _innerList)
            {
                item.Parent = null;
            }
            _innerList.Clear();
            NotifyOfCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _innerList.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            // This is the inner list's enumerator, so changing the collection while enumerating
            // throws.
            return _innerList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        int IList.Add(object value)
        {
            // Casts without a check: a value of another type throws InvalidCastException, while
            // null is cast to a null T and handed on.
            return Add((T)value);
        }

        bool IList.Contains(object value)
        {
            // Lookups by object are lenient: a value that is not a T gives false, -1 or no removal
            // instead of an exception.
            return value is T item && Contains(item);
        }

        int IList.IndexOf(object value)
        {
            return value is T item ? IndexOf(item) : -1;
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        void IList.Remove(object value)
        {
            if (value is T item)
            {
                Remove(item);
            }
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (T)value; }
        }

        bool IList.IsFixedSize => false;

        /// <summary>
        /// These object-typed members reuse the IList implementations, so they share the same cast
        /// and leniency rules.
        /// </summary>
        int ITreeNodesCollection<T>.IndexOf(object item) => ((IList)this).IndexOf(item);

        void ITreeNodesCollection<T>.Insert(int index, object item) => ((IList)this).Insert(index, item);

        int ITreeNodesCollection<T>.Add(object item) => ((IList)this).Add(item);

        void ITreeNodesCollection<T>.Remove(object item) => ((IList)this).Remove(item);

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_innerList).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot => ((ICollection)_innerList).SyncRoot;
    }
}
