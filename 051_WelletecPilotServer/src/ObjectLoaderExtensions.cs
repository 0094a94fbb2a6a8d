using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    static class ObjectLoaderExtensions
    {
        /// <summary>
        /// The object as it will be once the pending changes are applied: the new state from
        /// changes when the object is changed there, otherwise the stored object.
        /// </summary>
        public static Task<INObject> GetActualObjectAsync(this IObjectLoader loader, Guid id, IDictionary<Guid, INChange> changes)
        {
            if (changes != null && changes.TryGetValue(id, out var change))
                return Task.FromResult(change.New);
            return loader.LoadObjectAsync(id);
        }
    }
}
