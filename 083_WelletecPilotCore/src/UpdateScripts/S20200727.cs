/*
 * Replaces user-state attribute values that name no known user state. Types are indexed by id and
 * state names are put in a set up front, and then the objects from the guid selector are walked in
 * batches of 10000. Each user-state value that is not a Guid and is not in the name set becomes
 * the system none-state id, and the object is saved.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public class S20200727
    {
        public static async Task UpdateAsync(Func<DObject, Task> update, IObjectsAllSelectorLimit selectorLimit, IObjectsGuidsSelector guidsSelector, INMetadata metadata)
        {
            var types = metadata.Types.ToDictionary(x => x.Id, nType => nType);

            var states = new HashSet<string>(metadata.UserStates.Select(x => x.Name));

            const int takeNum = 10000;

            var objectsToUpdate = selectorLimit.EnumerateToUpdate(guidsSelector, CancellationToken.None, takeNum);
            foreach (var obj in objectsToUpdate)
            {
                INType type;
                if (!types.TryGetValue(obj.TypeId, out type)) continue;

                var attrs = type.Attributes.Where(x => x.Type == MAttrType.UserState);
                foreach (var attr in attrs)
                {
                    if (!obj.Attributes.ContainsKey(attr.Name)) continue;

                    var attrValue = obj.Attributes[attr.Name].Value;
                    if (attrValue == null || attrValue is Guid) continue;

                    // A value that names a known state is kept as the name here; it is not turned
                    // into an id.
                    if (states.Contains(attrValue.ToString())) continue;

                    obj.Attributes[attr.Name] = SystemStates.NONE_STATE_ID;
                    await update(obj);
                }
            }
        }
    }
}
