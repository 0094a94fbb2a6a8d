/*
 * Null-object ITypesCache: it holds no types or user states, and ShouldIgnoreAttribute returns
 * false for any type and attribute name.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.DataClasses
{
    internal class EmptyTypesCache : ITypesCache
    {
        public bool ShouldIgnoreAttribute(int typeId, string attributeName)
        {
            return false;
        }

        public IReadOnlyDictionary<int, INType> Types { get; } = new Dictionary<int, INType>();

        public IReadOnlyDictionary<Guid, INUserState> UserStates { get; } = new Dictionary<Guid, INUserState>();
    }
}
