/*
 * Keeps inheritable access records per object id in a concurrent dictionary. Loads complete at
 * once, and SetValue replaces an object's whole list rather than merging it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.LocalStorage
{
    public class InMemoryInheritableAccessDataStorage : IInheritableAccessDataStorage
    {
        private readonly ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>> _recordsByObject
            = new ConcurrentDictionary<Guid, IReadOnlyList<AccessRecord>>();

        public Task<IReadOnlyList<AccessRecord>> LoadAsync(Guid objId)
        {
            // For an unknown id, TryGetValue leaves access null, so the task completes with a null
            // result rather than throwing.
            _recordsByObject.TryGetValue(objId, out var access);
            return Task.FromResult(access);
        }

        public void SetValue(Guid objId, List<AccessRecord> value)
        {
            _recordsByObject[objId] = value;
        }

        public void Remove(Guid obj)
        {
            // Removing an id that is not present does nothing.
            _recordsByObject.TryRemove(obj, out _);
        }
    }
}
