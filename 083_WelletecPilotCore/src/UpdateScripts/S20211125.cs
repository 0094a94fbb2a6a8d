/*
 * For each root object id, loads the object and appends an allow record granting View and Share.
 * The record never expires (DateTime.MaxValue) and is inherited until secret. The object is then
 * saved, and an id for which the selector returns null is skipped.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public static class S20211125
    {
        public static async Task UpdateObjectsAsync(Func<Guid, Task<DObject>> selector, Func<DObject, Task> updater)
        {
            foreach (var id in DObject.RootsIds)
            {
                await AddInheritableShareAccessAsync(id, selector, updater);
            }
        }

        private static async Task AddInheritableShareAccessAsync(Guid id, Func<Guid, Task<DObject>> selector, Func<DObject, Task> updater)
        {
            var obj = await selector(id);
            if (obj == null) return;

            obj.Access.Add(new AccessRecord(0, 0, obj.Id, new Access(AccessLevel.View | AccessLevel.Share, DateTime.MaxValue, AccessInheritance.InheritUntilSecret, AccessType.Allow, null)));
            await updater(obj);
        }
    }
}
