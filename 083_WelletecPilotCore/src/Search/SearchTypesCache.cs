/*
 * Builds and caches, for each type-filter string, a Lucene filter that admits only objects whose
 * DObject.TypeId belongs to a visible type. Derived classes supply Types, and ResetFiltersCache
 * clears the cache so that later calls rebuild filters from the current Types.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Lucene.Net.Queries;
using Lucene.Net.Search;
using Lucene.Net.Util;
using System;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Core.Search
{
    using INType = Welletec.Pilot.DataClasses.INType;
    using INUserState = Welletec.Pilot.DataClasses.INUserState;

    public abstract class SearchTypesCache : ISearchTypesCache
    {
        private readonly ConcurrentDictionary<string, Filter> _cachedTypeFilters = new ConcurrentDictionary<string, Filter>();

        public abstract IReadOnlyDictionary<int, INType> Types { get; }
        public abstract IReadOnlyDictionary<Guid, INUserState> UserStates { get; }
        public abstract bool ShouldIgnoreAttribute(int typeId, string attributeName);

        public Filter GetTypeFilter(string typeFilter)
        {
            // A null filter string means no type filtering. GetOrAdd may run CreateTypeFilter more
            // than once when a key is first requested concurrently, but only one result is stored.
            return typeFilter == null ? null : _cachedTypeFilters.GetOrAdd(typeFilter, CreateTypeFilter);
        }

        private Filter CreateTypeFilter(string typeFilter)
        {
            var principals = Types.Values.Where(x => IsVisibleType(x, typeFilter))
                        .Select(x =>
                        {
                            // Encoding the type id at shift 0 gives the full-precision term, which
                            // is the only term an exact Int32 field with an unlimited precision
                            // step indexes.
                            var bytesRef = new BytesRef(NumericUtils.BUF_SIZE_INT32);
                            NumericUtils.Int32ToPrefixCoded(x.Id, 0, bytesRef);
                            return bytesRef;
                        }).ToArray();

            // CachingWrapperFilter keeps the matching documents per segment, so reusing the cached
            // filter skips repeated term lookups.
            return new CachingWrapperFilter(new TermsFilter("DObject.TypeId", principals));
        }

        private static bool IsVisibleType(INType type, string typeFilter)
        {
            // have access to all objects instance, even no visible from other
            if (type.Id == 1) return true;
            if (type.Name == "Shortcut_E67517F1-93F5-4756-B651-133B816D43C8") return true;

            // The filter string is split on commas, and a type is hidden when any entry appears in
            // its ExcludeFromSearch; for example, exclusions {"A"} with filter "A,B" hide it.
            var typeFilterArray = typeFilter.Split(',');
            var excludedFromSearch = type.ParsedConfiguration().ExcludeFromSearch;
            if (excludedFromSearch.Intersect(typeFilterArray).Any())
                return false;

            // File and Project_folder pass only when named in the filter; other types pass only if
            // they are user-kind and not service types.
            if (type.Name == "File" || type.Name == "Project_folder")
                return (typeFilterArray).Contains(type.Name);

            return !type.IsService && type.Kind == TypeKind.User;
        }

        protected void ResetFiltersCache()
        {
            _cachedTypeFilters.Clear();
        }
    }
}
