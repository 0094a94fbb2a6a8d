using System;
using System.Collections.Concurrent;

namespace Welletec.Pilot.Core.Search
{
    /// <summary>
    /// Cache of the Guid behind each term ordinal of one segment core. Several readers over the
    /// same core share it, so reads and writes may come from different threads: each slot holds
    /// a boxed Guid, written and read as a single reference.
    /// </summary>
    internal sealed class OrdinalIds
    {
        private readonly object[] _ids;
        private readonly ConcurrentDictionary<long, Guid> _largeIds;

        public OrdinalIds(long count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count));

            // An array covers every ordinal a segment normally has; beyond its size limit the ids
            // go to a dictionary instead.
            if (count <= int.MaxValue / 2)
                _ids = new object[count];
            else
                _largeIds = new ConcurrentDictionary<long, Guid>();
        }

        public bool TryGet(long ordinal, out Guid id)
        {
            if (_ids == null)
                return _largeIds.TryGetValue(ordinal, out id);

            if (ordinal >= 0 && ordinal < _ids.Length && _ids[ordinal] is Guid found)
            {
                id = found;
                return true;
            }

            id = Guid.Empty;
            return false;
        }

        /// <summary>
        /// Ordinals outside the range given at construction are not kept.
        /// </summary>
        public void Set(long ordinal, Guid id)
        {
            if (_ids == null)
            {
                _largeIds[ordinal] = id;
                return;
            }

            if (ordinal >= 0 && ordinal < _ids.Length)
                _ids[ordinal] = id;
        }
    }
}
