/*
 * Rewrites user-state attributes so that they hold a state id instead of a state name. It returns
 * at once when no metadata type has a user-state attribute. Otherwise it walks the objects given
 * by the guid selector in batches of 10000. For each user-state value that is not a Guid and
 * matches a user state's name, it stores that state's id and saves the object.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.UpdateScripts
{
    public class S20190524
    {
        public static async Task UpdateAsync(Func<DObject, Task> update, IObjectsAllSelectorLimit selectorLimit, INMetadata metadata, IObjectsGuidsSelector guidsSelector)
        {
            if (metadata.Types.All(x => x.Attributes.All(attr => attr.Type != MAttrType.UserState))) return;

            const int takeNum = 10000;

            var objectsToUpdate = selectorLimit.EnumerateToUpdate(guidsSelector, CancellationToken.None, takeNum);
            foreach (var obj in objectsToUpdate)
            {
                var type = metadata.Types.FirstOrDefault(x => x.Id == obj.TypeId);
                if (type == null) continue;

                var attrs = type.Attributes.Where(x => x.Type == MAttrType.UserState);
                foreach (var attr in attrs)
                {
                    if (!obj.Attributes.ContainsKey(attr.Name)) continue;

                    var attrValue = obj.Attributes[attr.Name].Value;
                    // A Guid value is already a state id, so it is left as it is.
                    if (attrValue == null || attrValue is Guid) continue;

                    var state = metadata.UserStates.FirstOrDefault(x => x.Name == attrValue.ToString());
                    if (state == null) continue;

                    obj.Attributes[attr.Name] = state.Id;
                    await update(obj);
                }
            }
        }
    }
}
