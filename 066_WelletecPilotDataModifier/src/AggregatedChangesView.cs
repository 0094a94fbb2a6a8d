/*
 * Exposes the changes of every registered provider as one read-only dictionary that is computed on
 * each query rather than stored. Keys are the distinct union of all providers' change keys, while
 * values always come from the supplied lookup function, which decides what a merged key maps to.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.DataModifier
{
    internal class AggregatedChangesView : IReadOnlyDictionary<Guid, INChange>
    {
        private readonly List<IProvideChanges> _registry;
        private readonly Func<Guid, INChange> _getChange;

        public AggregatedChangesView(List<IProvideChanges> registry, Func<Guid, INChange> getChange)
        {
            _registry = registry;
            _getChange = getChange;
        }

        private IEnumerable<Guid> GetAllKeys()
        {
            return _registry.SelectMany(x => x.Changes).Select(x => x.Key).Distinct();
        }

        /// <summary>
        /// Unlike TryGetValue, this does not check membership first, so the lookup alone handles a
        /// missing key.
        /// </summary>
        public INChange this[Guid key] => _getChange(key);

        public IEnumerable<Guid> Keys => GetAllKeys();

        public IEnumerable<INChange> Values => GetAllKeys().Select(key => _getChange(key));

        /// <summary>
        /// Re-walks and de-duplicates every provider's changes on each call.
        /// </summary>
        public int Count => GetAllKeys().Count();

        public bool ContainsKey(Guid key)
        {
            // Stops at the first provider holding the key, without building the key union.
            return _registry.Any(x => x.Changes.ContainsKey(key));
        }

        public bool TryGetValue(Guid key, out INChange value)
        {
            if (ContainsKey(key))
            {
                value = _getChange(key);
                return true;
            }

            value = null;
            return false;
        }

        public IEnumerator<KeyValuePair<Guid, INChange>> GetEnumerator()
        {
            // Lazy: the lookup runs for each pair only as enumeration reaches it.
            return GetAllKeys().Select(key => new KeyValuePair<Guid, INChange>(key, _getChange(key))).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
