/*
 * Selects the object ids of children whose type id the filter matches. Evaluation is deferred, so
 * the filter is consulted only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.ProjectionsRepository
{
    public static class TypeFilterExtensions
    {
        public static IEnumerable<Guid> Filter(this IEnumerable<DChild> children, ITypeFilter filter)
        {
            return children.Where(x => filter.Matches(x.TypeId)).Select(x => x.ObjectId);
        }
    }
}
