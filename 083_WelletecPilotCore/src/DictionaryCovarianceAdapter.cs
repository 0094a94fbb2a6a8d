/*
 * Presents a read-only dictionary of TValue as one of TReadOnlyValue, which IReadOnlyDictionary
 * cannot do itself because it is not covariant in its value type. Every member forwards to the
 * wrapped dictionary and converts values on the way out. This relies on the constraint that TValue
 * derives from TReadOnlyValue.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Core
{
    internal class DictionaryCovarianceAdapter<TKey, TValue, TReadOnlyValue> : IReadOnlyDictionary<TKey, TReadOnlyValue> where TValue : TReadOnlyValue
    {
        private readonly IReadOnlyDictionary<TKey, TValue> _dictionary;

        public DictionaryCovarianceAdapter(IReadOnlyDictionary<TKey, TValue> dictionary)
        {
            _dictionary = dictionary;
        }

        public IEnumerator<KeyValuePair<TKey, TReadOnlyValue>> GetEnumerator()
        {
            // Pairs are rebuilt lazily during enumeration; no copy of the dictionary is made.
            return _dictionary.Select(x => new KeyValuePair<TKey, TReadOnlyValue>(x.Key, x.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int Count { get { return _dictionary.Count; } }
        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public TReadOnlyValue this[TKey key] { get { return _dictionary[key]; } }

        public IEnumerable<TKey> Keys { get { return _dictionary.Keys; } }
        public IEnumerable<TReadOnlyValue> Values { get { return _dictionary.Values.Cast<TReadOnlyValue>(); } }

        public bool TryGetValue(TKey key, out TReadOnlyValue value)
        {
            // An out parameter cannot be converted directly, so the value is read into a TValue
            // first and then assigned. On a miss that value is TValue's default.
            TValue result;
            var success = _dictionary.TryGetValue(key, out result);
            value = result;
            return success;
        }
    }
}
