/*
 * Lookup helpers that return a fallback instead of throwing when a key is absent, with overloads
 * for IReadOnlyDictionary and IDictionary. A maximum over projected dictionary values returns 0
 * when the dictionary is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.Common
{
    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
        {
            // The single-argument overloads fall back to default(TValue): null for reference
            // types, 0 for numbers.
            return dictionary.TryGetValue(key, out TValue value) ? value : default(TValue);
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out TValue value) ? value : default(TValue);
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> defaultValueProvider)
        {
            // The provider runs only when the key is missing, so the default is built only when it
            // is needed.
            return dictionary.TryGetValue(key, out TValue value) ? value : defaultValueProvider();
        }

        public static long MaxOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, Func<TValue, long> getValue)
        {
            // DefaultIfEmpty supplies a single 0 for an empty dictionary, so Max returns 0 instead
            // of throwing. When the dictionary is not empty, the true maximum is returned even if
            // it is negative; for example, values -5 and -2 give -2.
            return dictionary.Select(x => getValue(x.Value)).DefaultIfEmpty().Max();
        }
    }
}
