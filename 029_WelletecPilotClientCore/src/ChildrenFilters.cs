/*
 * Narrows a list of child entries to the object ids of those children whose type matches a type
 * looked up by name in the backend's type table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ClientCore
{
    public static class ChildrenFilters
    {
        public static IEnumerable<Guid> Filter(this IEnumerable<DChild> children, IBackend backend, string typeName)
        {
            var types = backend.GetTypes();
            // First throws when no type has this name; if several types share it, the first one
            // found is used.
            var type = types.Values.First(x => x.Name == typeName);

            return children.Where(x => x.TypeId == type.Id).Select(x => x.ObjectId);
        }
    }
}
