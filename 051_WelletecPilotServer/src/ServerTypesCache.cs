/*
 * Builds three lookups from shared metadata: types by id, user states by id, and the (type id,
 * attribute name) pairs whose attributes are flagged IgnoreIndex. Each lookup is computed on first
 * access and cached until Reset. Reset clears all three, clears the base class's filter cache and
 * raises OnChange. The synchronous members block until the asynchronous lookups are ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class ServerTypesCache : SearchTypesCache, IServerTypesCache
    {
        private readonly ResettableLazyAsync<HashSet<(int typeId, string attname)>> _ignoredAttributes;
        private readonly ResettableLazyAsync<Dictionary<int, INType>> _types;
        private readonly ResettableLazyAsync<Dictionary<Guid, INUserState>> _userStates;

        public ServerTypesCache(ResettableLazyAsync<INMetadata> metadata)
        {
            // Scans every attribute of every type. For example, a type with id 5 that has one
            // flagged attribute contributes a single pair with type id 5.
            _ignoredAttributes = new ResettableLazyAsync<HashSet<(int typeId, string attname)>>(async () =>
            {
                var ignoredAttrs = new HashSet<(int typeId, string attname)>();
                var newMetadata = await metadata.Value;
                foreach (var type in newMetadata.Types)
                {
                    foreach (var attr in type.Attributes)
                    {
                        if(attr.IgnoreIndex)
                            ignoredAttrs.Add((type.Id, attr.Name));
                    }
                }

                return ignoredAttrs;
            });

            _types = new ResettableLazyAsync<Dictionary<int, INType>>(async () =>
            {
                var newMetadata = await metadata.Value;

                // ToDictionary throws if two types share an id.
                return newMetadata.Types.ToDictionary(x => x.Id);
            });


            _userStates = new ResettableLazyAsync<Dictionary<Guid, INUserState>>(async () =>
            {
                var newMetadata = await metadata.Value;
                return newMetadata.UserStates.ToDictionary(x => x.Id);
            });
        }

        public event EventHandler<EventArgs> OnChange;
        /// <summary>
        /// GetAwaiter().GetResult() blocks the calling thread until the metadata has loaded and
        /// rethrows any load exception unwrapped.
        /// </summary>
        public override IReadOnlyDictionary<int, INType> Types => _types.Value.GetAwaiter().GetResult();
        public override IReadOnlyDictionary<Guid, INUserState> UserStates => _userStates.Value.GetAwaiter().GetResult();

        /// <summary>
        /// All caches are cleared before OnChange fires, so a handler that reads Types or
        /// UserStates triggers a rebuild from the metadata.
        /// </summary>
        public void Reset()
        {
            _types.Reset();
            _userStates.Reset();
            _ignoredAttributes.Reset();
            ResetFiltersCache();
            OnChange?.Invoke(this, EventArgs.Empty);
        }

        public override bool ShouldIgnoreAttribute(int typeId, string attributeName)
        {
            // The match needs both the type id and the exact attribute name, compared with default
            // string equality.
            return _ignoredAttributes.Value.GetAwaiter().GetResult().Contains((typeId, attributeName));
        }
    }
}
