/*
 * Wraps a Dictionary so that every change goes through Add and Remove, and each of those raises
 * exactly one CollectionChanged after the change is made. The indexer, Clear and the pair
 * overloads are built on those two, so a replace raises Remove then Add, and a Clear raises one
 * Remove per key. Reads, enumeration and CopyTo go straight to the inner dictionary and raise
 * nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Welletec.Pilot.BimViewer.Tools
{
    /// <summary>
    /// A dictionary that tells its listeners of each entry added or removed. Setting a key that
    /// stands already removes the old entry and adds the new one; setting the same value again
    /// tells nothing.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        public event EventHandler<DictionaryChangedEventArgs<TKey, TValue>> CollectionChanged;

        public TValue this[TKey key]
        {
            get => _items[key];
            set
            {
                // Replacing 5 with 7 under key k raises Remove(k, 5) then Add(k, 7); setting 5
                // again while it is stored raises nothing.
                if (_items.TryGetValue(key, out var old))
                {
                    if (EqualityComparer<TValue>.Default.Equals(old, value))
                        return;
                    Remove(key);
                }
                Add(key, value);
            }
        }

        public ICollection<TKey> Keys => _items.Keys;

        public ICollection<TValue> Values => _items.Values;

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            // Dictionary.Add throws on a duplicate key, so no event is raised in that case.
            _items.Add(key, value);
            OnChanged(DictionaryChangeAction.Add, key, value);
        }

        public bool Remove(TKey key)
        {
            if (!_items.TryGetValue(key, out var value))
                return false;
            _items.Remove(key);
            OnChanged(DictionaryChangeAction.Remove, key, value);
            return true;
        }

        public void Clear()
        {
            // The keys are copied first because Remove changes the dictionary, and enumerating its
            // live key collection while it changes would throw.
            foreach (var key in new List<TKey>(_items.Keys))
                Remove(key);
        }

        public bool ContainsKey(TKey key)
        {
            return _items.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _items.TryGetValue(key, out value);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when both the key and its value match, using the default comparers.
            return Contains(item) && Remove(item.Key);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_items).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnChanged(DictionaryChangeAction action, TKey key, TValue value)
        {
            // Raised synchronously after the inner dictionary has changed, so handlers already see
            // the new contents.
            CollectionChanged?.Invoke(this, new DictionaryChangedEventArgs<TKey, TValue>(action, key, value));
        }
    }
}
