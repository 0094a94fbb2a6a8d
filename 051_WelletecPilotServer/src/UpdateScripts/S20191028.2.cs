/*
 * Rewrites attribute references in stored filter text, replacing each attribute name after the
 * marker "→attribute " with that attribute's title. The first pass converts the task filter value
 * of every settings entry, matching against task and workflow types. The second pass converts the
 * search criteria attribute of objects whose TypeId is 1, matching against user types that are not
 * task, stage or workflow types. Each changed entry is written back individually.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Server.UpdateScripts.Scripts.Databases.Migrator;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20191028 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20191028;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
          
            var pool = connection.AsConnectionPool();
                using (var metadataSelector = new MetadataSelector(pool))
                using (var subscribersKeysSelector = new SettingsAllKeysSelector(pool))
                using (var subscriberSelector = new SettingsSelector(pool))
                using (var subscriberUpdater = new SettingsUpdater(connection))
                using (var objectAllSelectorLimit = new ObjectsAllSelectorLimitOld(pool))
                using (var guidsSelector = new ObjectsAllGuidsSelector(pool))
                using (var objUpdater = new ObjectUpdaterOld(connection))
                {
                    var metadata = await metadataSelector.SelectAsync();
                    // Task types come before workflow types, and the replacement takes the first
                    // attribute with a matching name. This order decides which title wins when
                    // names collide.
                    var taskTypes = metadata.Types.Where(x => x.Name.StartsWith("task_"))
                        .Concat(metadata.Types.Where(x => x.Name.StartsWith("workflow_"))).ToList();

                    var subscribersIds = await subscribersKeysSelector.SelectAsync();
                    foreach (var subscribersKey in subscribersIds)
                    {
                        var subscriberObject = await subscriberSelector.SelectAsync(subscribersKey);
                        string value;
                        // Entries without the filter value, or with a null value, are neither
                        // changed nor written.
                        if (subscriberObject.Values.TryGetValue("TasksFilters-deab09c1-2276-457b-a59b-5682baec43c7", out value) && value != null)
                        {
                            var newValue = ReplaceAttributeNames(value, taskTypes);
                            subscriberObject.Values["TasksFilters-deab09c1-2276-457b-a59b-5682baec43c7"] = newValue;
                            await subscriberUpdater.UpdateAsync(subscribersKey, subscriberObject);
                        }
                    }

                    // Materialized once so every object reuses the same list instead of
                    // re-filtering metadata.
                    var userTypes = GetUserTypes(metadata).ToList();
                    foreach (var obj in objectAllSelectorLimit.EnumerateToUpdate(guidsSelector, CancellationToken.None, 10000))
                    {
                        DValue value;
                        if (obj.TypeId == 1 && obj.Attributes.TryGetValue("SearchCriteria 52F6E73A-D736-49CD-8807-5AD955506A37", out value) && value != null)
                        {
                            var newValue = ReplaceAttributeNames(value.StrValue, userTypes);
                            obj.Attributes["SearchCriteria 52F6E73A-D736-49CD-8807-5AD955506A37"] = newValue;
                            await objUpdater.UpdateAsync(obj);
                        }
                    }
                }
        }

        /// <summary>
        /// Marker positions are computed once on the original text. delta adds how much earlier
        /// replacements have lengthened or shortened the string. For example, if replacing name
        /// "ab" with title "Title" adds 3 characters, the next precomputed position is shifted by
        /// +3.
        /// </summary>
        private static string ReplaceAttributeNames(string input, IReadOnlyList<INType> types)
        {
            const string attributeQ = "→attribute ";
            var all = types.SelectMany(x => x.Attributes).ToList();

            var attrIndices = AllIndicesOf(input, attributeQ);
            var delta = 0;
            foreach (var pos in attrIndices)
            {
                var adjustedPos = pos + delta;
                // The name runs from just after the marker up to the next ':'. A marker with no
                // ':' after it is left unchanged.
                var endPos = input.IndexOf(':', adjustedPos);
                if (endPos == -1)
                    continue;
                var attrName = input.Substring(adjustedPos + attributeQ.Length, endPos - adjustedPos - attributeQ.Length);
                // Names matching no attribute are left unchanged and do not alter delta.
                var attr = all.FirstOrDefault(x => x.Name == attrName);
                if (attr == null)
                    continue;
                input = input.Substring(0, adjustedPos + attributeQ.Length) + attr.Title + input.Substring(endPos);
                delta += attr.Title.Length - attrName.Length;
            }
            return input;
        }

        /// <summary>
        /// Finds non-overlapping occurrences by resuming the search just past each match. Searching
        /// "aa" in "aaaa" yields 0 and 2. The comparison uses invariant-culture rules, not ordinal
        /// ones.
        /// </summary>
        private static List<int> AllIndicesOf(string str, string value)
        {
            var indexes = new List<int>();
            var current = 0;
            while (true)
            {
                current = str.IndexOf(value, current, StringComparison.InvariantCulture);
                if (current == -1)
                    return indexes;
                indexes.Add(current);
                current += value.Length;
            }
        }

        /// <summary>
        /// Internal, not private, so code elsewhere in the assembly can also use it.
        /// </summary>
        internal static IEnumerable<INType> GetUserTypes(DMetadata metadata)
        {
            return metadata.Types.Where(x => x.Kind == TypeKind.User && !x.IsTaskType() && !x.IsWorkflowStageType() && !x.IsWorkflowType());
        }
    }
}
