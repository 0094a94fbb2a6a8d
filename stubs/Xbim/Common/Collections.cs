// Stand-in for Xbim.Common's XbimMultiValueDictionary (Xbim.Essentials): a dictionary whose
// values are collections (of a kind chosen by Create), Add putting a value under its key.
using System;
using System.Collections.Generic;

namespace Xbim.Common
{
    public class XbimMultiValueDictionary<TKey, TValue> : Dictionary<TKey, ICollection<TValue>>
    {
        private Func<ICollection<TValue>> _newCollection = () => new List<TValue>();

        public static XbimMultiValueDictionary<TKey, TValue> Create<TCollection>() where TCollection : ICollection<TValue>, new() =>
            new XbimMultiValueDictionary<TKey, TValue> { _newCollection = () => new TCollection() };

        public void Add(TKey key, TValue value)
        {
            if (!TryGetValue(key, out var values))
                this[key] = values = _newCollection();
            values.Add(value);
        }
    }
}
