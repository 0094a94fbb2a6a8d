/*
 * Caches the types and user states from metadata by id, and remembers which type attributes are
 * marked IgnoreIndex, so search code can skip those attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    internal class LocalTypesCache : SearchTypesCache, ILocalTypesCache
    {
        private IReadOnlyDictionary<int, INType> _types;
        private IReadOnlyDictionary<Guid, INUserState> _userStates;
        private HashSet<(int, string)> _ignoredAttributes;

        public override IReadOnlyDictionary<int, INType> Types => _types;
        public override IReadOnlyDictionary<Guid, INUserState> UserStates => _userStates;

        /// <summary>
        /// Update must run first, because until then _ignoredAttributes is null and this lookup
        /// throws.
        /// </summary>
        public override bool ShouldIgnoreAttribute(int typeId, string attributeName)
        {
            return _ignoredAttributes.Contains((typeId, attributeName));
        }

        /// <summary>
        /// Builds new collections locally and only then swaps them into the fields, then calls
        /// ResetFiltersCache so cached filters are rebuilt from the new types.
        /// </summary>
        public void Update(INMetadata metadata)
        {
            var types = new Dictionary<int, INType>();
            var ignoredAttributes = new HashSet<(int, string)>();
            foreach (var type in metadata.Types)
            {
                // If two types share an Id, the later one replaces the earlier.
                types[type.Id] = type;
                foreach(var attr  in type.Attributes)
                {
                    if (attr.IgnoreIndex) ignoredAttributes.Add((type.Id, attr.Name));
                }
            }
            _types = types;
            // ToDictionary throws if two user states share an Id.
            _userStates = metadata.UserStates.ToDictionary(x => x.Id);
            _ignoredAttributes = ignoredAttributes;
            ResetFiltersCache();
        }
    }
}
