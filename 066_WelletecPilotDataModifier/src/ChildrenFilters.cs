/*
 * Maps children to their object ids, keeping only those whose type id matches the backend type
 * found by a case-insensitive name match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.DataModifier
{
    public static class ChildrenFilters
    {
        public static IEnumerable<Guid> Filter(this IEnumerable<DChild> children, IBackend backend, string typeName)
        {
            // The type lookup runs at call time, but the child filter runs lazily on enumeration.
            // `First` throws `InvalidOperationException` when no type name matches.
            var types = backend.GetTypes();
            var type = types.Values.First(x => x.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase));
            return children
                .Where(x => x.TypeId == type.Id)
                .Select(x => x.ObjectId);
        }
    }
}
