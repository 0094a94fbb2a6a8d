/*
 * Wraps the modifier's map of change builders as a read-only dictionary that shows only dirty
 * builders, each mapped to its Change. Nothing is copied: every member filters the shared map when
 * called, so the view follows later edits to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    internal class DirtyChanges : IReadOnlyDictionary<Guid, INChange>
    {
        private readonly Dictionary<Guid, IObjectChangeBuilder> _source;

        public DirtyChanges(Dictionary<Guid, IObjectChangeBuilder> source)
        {
            _source = source;
        }

        public INChange this[Guid key] {
            get {
                // A key that exists but whose builder is not dirty counts as absent, the same rule
                // ContainsKey and TryGetValue keep.
                if (_source.TryGetValue(key, out var builder) && builder.IsDirty) return builder.Change;
                throw new KeyNotFoundException();
            }
        }

        public IEnumerable<Guid> Keys => _source.Where(x => x.Value.IsDirty).Select(x => x.Key);
        public IEnumerable<INChange> Values => _source.Where(x => x.Value.IsDirty).Select(x => x.Value.Change);
        /// <summary>
        /// Count walks every builder on each call, so it costs time in proportion to the whole map,
        /// not to the dirty part.
        /// </summary>
        public int Count => _source.Values.Count(x => x.IsDirty);
        public bool ContainsKey(Guid key)
        {
            return _source.TryGetValue(key, out var builder) && builder.IsDirty;
        }

        public bool TryGetValue(Guid key, out INChange value)
        {
            value = null;
            if (_source.TryGetValue(key, out var builder) && builder.IsDirty)
            {
                value = builder.Change;
                return true;
            }

            return false;
        }

        public IEnumerator<KeyValuePair<Guid, INChange>> GetEnumerator()
        {
            return _source.Where(x => x.Value.IsDirty).Select(x => new KeyValuePair<Guid, INChange>(x.Key, x.Value.Change)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
