/*
 * Rewrites stored filter and search strings. In these strings, each "→attribute " marker is
 * followed by an attribute name and a colon, and the script replaces that name with the
 * attribute's Title. The first pass goes over every user settings key and rewrites the tasks
 * filter setting using the attributes of types whose names start with task_ or workflow_. The
 * second pass goes over objects whose TypeId is 1 and rewrites their search criteria attribute
 * using the attributes of user types. Task, stage and workflow types are excluded from that set.
 * ReplaceAttributeNames finds all marker positions once and then corrects them with a running
 * offset as the text grows or shrinks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20191028 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20191028;

        public override async Task UpdateMainAsync(System.Data.SQLite.SQLiteConnection connection)
        {
            var pool = connection.AsConnectionPool();

            using (var metadataSelector = new MetadataSelector(pool))
            using (var settingsAllKeysSelector = new SettingsAllKeysSelector(pool))
            using (var settingsSelector = new SettingsSelector(pool))
            using (var settingsUpdater = new SettingsUpdater(connection))
            using (var objectAllSelectorLimit = new ObjectsAllSelectorLimitOld(pool))
            using (var guidsSelector = new ObjectsAllGuidsSelector(pool))
            using (var objectUpdater = new ObjectUpdaterOld(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                
                // Task types come before workflow types. Since the lookup takes the first match, a
                // name defined in both resolves to the task type's attribute.
                var taskTypes = metadata.Types.Where(x => x.Name.StartsWith("task_")).Concat(metadata.Types.Where(x => x.Name.StartsWith("workflow_"))).ToList();

                var userSettingKeys = await settingsAllKeysSelector.SelectAsync();
                foreach (var key in userSettingKeys)
                {
                    var settings = await settingsSelector.SelectAsync(key);
                    // Settings without this entry, or with a null entry, are skipped and not
                    // rewritten.
                    if (!settings.Values.TryGetValue("TasksFilters-deab09c1-2276-457b-a59b-5682baec43c7", out var filter))
                        continue;

                    if (filter == null)
                        continue;

                    var converted = ReplaceAttributeNames(filter, taskTypes);
                    settings.Values["TasksFilters-deab09c1-2276-457b-a59b-5682baec43c7"] = converted;
                    // The whole settings object is written back under the same key.
                    await settingsUpdater.UpdateAsync(key, settings);
                }

                var userTypes = GetUserTypes(metadata).ToList();
                foreach (var obj in objectAllSelectorLimit.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000))
                {
                    if (obj.TypeId != 1)
                        continue;

                    if (!obj.Attributes.TryGetValue("SearchCriteria 52F6E73A-D736-49CD-8807-5AD955506A37", out var val))
                        continue;

                    if (val == null)
                        continue;

                    // The conversion runs only when the attribute exists and is non-null. Only
                    // then is the object saved.
                    var converted = ReplaceAttributeNames(val.StrValue, userTypes);
                    obj.Attributes["SearchCriteria 52F6E73A-D736-49CD-8807-5AD955506A37"] = converted;
                    await objectUpdater.UpdateAsync(obj);
                }
            }
        }

        /// <summary>
        /// Marker positions come from the unchanged input, so each replacement shifts later markers
        /// by the difference between title and name lengths. For example, in "→attribute ab:x
        /// →attribute cd:y" the markers are at 0 and 16. If "ab" becomes "Alpha", the offset grows
        /// by 3 and the second marker is then found at 19.
        /// </summary>
        private static string ReplaceAttributeNames(string input, IReadOnlyList<INType> types)
        {
            var attrs = types.SelectMany(x => x.Attributes).ToList();
            var indices = AllIndicesOf(input, "→attribute ");
            int offset = 0;
            foreach (var index in indices)
            {                
                // The colon is searched from the marker's shifted position. A marker with no later
                // colon is skipped.
                var nextIndex = input.IndexOf(':', index + offset);
                if (nextIndex == -1)
                    continue;

                var attributeName = input.Substring(index + offset + "→attribute ".Length,
                    nextIndex - index - offset - "→attribute ".Length);

                // The name must match exactly with string ==. An unknown name is left as it is and
                // adds nothing to the offset.
                var attr = attrs.FirstOrDefault(x => x.Name == attributeName);
                if (attr == null)
                    continue;

                // The splice keeps the marker and the colon and swaps only the text between them.
                input = input.Substring(0, index + offset + "→attribute ".Length) +
                             attr.Title + input.Substring(nextIndex);                          
                offset += attr.Title.Length - attributeName.Length;
            }

            return input;
        }

        /// <summary>
        /// Collects non-overlapping occurrences from left to right with culture-invariant
        /// comparison. Each search resumes just past the previous match.
        /// </summary>
        private static List<int> AllIndicesOf(string text, string value)
        {            
            var indexes = new List<int>();
            int index = 0;
            while (true)
            {
                index = text.IndexOf(value, index, System.StringComparison.InvariantCulture);
                if (index == -1)
                    return indexes;
                indexes.Add(index);
                index += value.Length;
            }            
        }

        /// <summary>
        /// Keeps only user-kind types that are not task, workflow stage or workflow types.
        /// </summary>
        internal static IEnumerable<INType> GetUserTypes(DMetadata metadata)
        {
            return metadata.Types.Where(x => x.Kind == TypeKind.User &&
                                             !x.IsTaskType() &&
                                             !x.IsWorkflowStageType() &&
                                             !x.IsWorkflowType());
        }
    }
}
