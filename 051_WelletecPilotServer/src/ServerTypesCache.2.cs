/*
 * Caches types, user states and the set of attributes excluded from indexing, each built lazily
 * from the shared metadata on first use. The synchronous properties block on these async lazies.
 * Reset drops all three caches and the base class's filter cache, then raises OnChange, so the
 * next read rebuilds from the metadata value current at that time; the metadata lazy passed in is
 * not reset here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    class ServerTypesCache : SearchTypesCache, IServerTypesCache
    {
        private readonly ResettableLazyAsync<HashSet<(int typeId, string attrName)>> _ignoredAttributes;
        private readonly ResettableLazyAsync<Dictionary<int, INType>> _types;
        private readonly ResettableLazyAsync<Dictionary<Guid, INUserState>> _userStates;

        public ServerTypesCache(ResettableLazyAsync<INMetadata> metadata)
        {
            // Collects a (typeId, attribute name) pair for every attribute flagged IgnoreIndex, so
            // each lookup is one hash probe.
            _ignoredAttributes = new ResettableLazyAsync<HashSet<(int, string)>>(async () =>
            {
                var ignoredAttrs = new HashSet<(int, string)>();
                foreach (var type in (await metadata.Value).Types)
                {
                    foreach (var attr in type.Attributes)
                    {
                        if (attr.IgnoreIndex)
                            ignoredAttrs.Add((type.Id, attr.Name));
                    }
                }

                return ignoredAttrs;
            });

            // ToDictionary throws on a duplicate type Id, and that exception surfaces on the first
            // read of Types.
            _types =
                new ResettableLazyAsync<Dictionary<int, INType>>(async () =>
                    (await metadata.Value).Types.ToDictionary(x => x.Id));
            _userStates =
                new ResettableLazyAsync<Dictionary<Guid, INUserState>>(async () =>
                    (await metadata.Value).UserStates.ToDictionary(x => x.Id));
        }

        /// <summary>
        /// Blocks the caller until metadata is loaded; the first read after construction or Reset
        /// pays for the build.
        /// </summary>
        public override IReadOnlyDictionary<int, INType> Types => _types.Value.GetAwaiter().GetResult();
        public override IReadOnlyDictionary<Guid, INUserState> UserStates => _userStates.Value.GetAwaiter().GetResult();
        public event EventHandler<EventArgs>? OnChange;

        public void Reset()
        {
            _types.Reset();
            _userStates.Reset();
            _ignoredAttributes.Reset();
            ResetFiltersCache();
            // Raised only after every cache is cleared, so handlers that read from this cache get
            // rebuilt values.
            OnChange?.Invoke(this, EventArgs.Empty);
        }

        public override bool ShouldIgnoreAttribute(int typeId, string attributeName)
        {
            return _ignoredAttributes.Value.GetAwaiter().GetResult().Contains((typeId, attributeName));
        }
    }
}
