/*
 * Replaces user-state ids with state names, both in object attribute values and in the metadata's
 * UserState attribute configurations. UpdateAsync rewrites every attribute whose value parses as
 * the Guid of a state in metaUserStates, and it saves each enumerated object through update. After
 * that, when meta is given, UpdateMeta turns each UserState attribute's obsolete configuration
 * into a list of names looked up in meta.UserStates and increments meta.Version.
 */
using Welletec.Pilot.DataClasses.Configuration.Obsolete;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Core.UpdateScripts
{
    using Welletec.Pilot.DataClasses;

    public static class S20180717
    {
        public static async Task UpdateAsync(
           DMetadata meta,
           Func<DObject, Task> update,
           IObjectsAllSelectorLimit selectorLimit,
           IObjectsGuidsSelector guidsSelector,
           List<MUserState> metaUserStates)
        {
            foreach (var selectedObject in selectorLimit.EnumerateToUpdate(guidsSelector))
            {
                // The key names are copied first, so the loop can assign into Attributes while
                // walking them without enumerating the collection it changes.
                var attrKeys = new List<string>(selectedObject.Attributes.Keys);
                foreach (var attribute in attrKeys)
                {
                    if (!selectedObject.Attributes.TryGetValue(attribute, out var stateId))
                    {
                        continue;
                    }

                    if (stateId.Value == null)
                    {
                        continue;
                    }

                    // Only a value whose text parses as a Guid and matches a state in
                    // metaUserStates is rewritten; every other attribute keeps its value.
                    if (!Guid.TryParse($"{stateId.Value}", out var stateGuid))
                    {
                        continue;
                    }

                    var stateAttr = metaUserStates.FirstOrDefault(m => m.Id.Equals(stateGuid));
                    if (stateAttr == null)
                    {
                        continue;
                    }

                    selectedObject.Attributes[attribute] = stateAttr.Name;
                }
                // update is called for each enumerated object, whether or not any of its
                // attributes changed.
                await update(selectedObject);
            }

            if (meta != null) UpdateMeta(meta);
        }

        private static void UpdateMeta(DMetadata meta)
        {
            foreach (var type in meta.Types)
            {
                foreach (var attribute in type.Attributes.Where(a => a.Type == MAttrType.UserState))
                {
                    var usc = GetNewUserStateConfiguration(attribute, meta);
                    attribute.Configuration = UserStatesConfigurationSerializer.Serialize(usc);
                }
            }

            // The version goes up by one per call, however many attributes were converted.
            meta.Version++;
        }

        private static UserStatesConfiguration GetNewUserStateConfiguration(
            MAttribute attribute,
            DMetadata meta)
        {
            var obsoleteUserStateConfiguration = UserStateConfigurationSerializer.Deserialize(attribute.Configuration);
            var newUserStatesConfiguration = new UserStatesConfiguration();
            newUserStatesConfiguration.UserStates = GetNamesOfStatesByGuid(obsoleteUserStateConfiguration.UserStates, meta.UserStates);
            return newUserStatesConfiguration;
        }

        /// <summary>
        /// Ids with no matching state are dropped and the order of the ids is kept: for ids [a, b]
        /// where only b is known, the result is [name of b].
        /// </summary>
        private static List<string> GetNamesOfStatesByGuid(List<Guid> ids, List<MUserState> userStates)
        {
            var stateTitles = new List<string>();
            foreach (var id in ids)
            {
                var state = userStates.FirstOrDefault(u => u.Id.Equals(id));
                if (state != null)
                    stateTitles.Add(state.Name);
            }
            return stateTitles;
        }
    }
}
