/*
 * Maps each key to a WeakList of values, guarded by a reader-writer lock so lookups can run
 * concurrently while Add and Remove are exclusive. A key exists only while its list holds values:
 * Add creates the list on first use, and Remove deletes the key once the list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Welletec.Pilot.Common.Utils
{
    public class MultiValueWeakDictionary<TKey, TValue> where TValue : class
    {
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        private readonly Dictionary<TKey, WeakList<TValue>> _dictionary = new Dictionary<TKey, WeakList<TValue>>();

        public void Add(TKey key, TValue value)
        {
            _lock.EnterWriteLock();
            try
            {
                if (!_dictionary.TryGetValue(key, out WeakList<TValue> list))
                {
                    list = new WeakList<TValue>();
                    _dictionary[key] = list;
                }

                // Skips a value already present under this key, so repeated Add calls store one
                // entry.
                if (!list.Contains(value))
                    list.Add(value);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Remove(TKey key, TValue value)
        {
            _lock.EnterWriteLock();
            try
            {
                if (_dictionary.TryGetValue(key, out WeakList<TValue> list))
                {
                    list.Remove(value);
                    // An emptied list is dropped so that the dictionary keeps no keys without
                    // values.
                    if (!list.Any())
                        _dictionary.Remove(key);
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public IEnumerable<TValue> this[TKey key]
        {
            get
            {
                _lock.EnterReadLock();
                try
                {

                    if (!_dictionary.TryGetValue(key, out WeakList<TValue> list))
                        return Enumerable.Empty<TValue>();
                    // Returns a copy made under the read lock, so callers can enumerate it after
                    // the lock is released. An unknown key gives an empty sequence.
                    return list.ToList();
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }
        }
    }
}
