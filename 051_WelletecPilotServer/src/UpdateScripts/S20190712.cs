/*
 * Merges a bundled task configuration into the stored metadata, then writes task filter settings
 * for each department directly under the root organization unit. UpdateMainAsync reads the current
 * metadata and picks the Russian or English resource depending on whether CyrillicHelper reports
 * Cyrillic. It deserializes that resource and renumbers its type ids and sort values to start just
 * above the existing maximums. It then merges types, user states, state machines and automation
 * config, bumps the version and saves. Last, it builds a localized filter list and stores it under
 * a fixed feature key in each department's settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20190712 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20190712;

        public override async System.Threading.Tasks.Task UpdateMainAsync(System.Data.SQLite.SQLiteConnection connection)
        {
            // Selectors read through a pool wrapping the connection, while updaters write through
            // the connection itself; the using declarations dispose all of them when the method
            // ends.
            var pool = connection.AsConnectionPool();
            using var settingSelector = new SettingsSelector(pool);
            using var orgUnitSelectorFinder = new OrganizationUnitFinder(pool);
            using var settingAllSelector = new SettingsAllKeysSelector(pool);
            using var settingsUpdater = new SettingsUpdater(connection);
            using var metadataSelector = new MetadataSelector(pool);
            using var metadataUpdater = new MetadataUpdater(connection);

            var metadata = await metadataSelector.SelectAsync();
            var helper = new CyrillicHelper(metadata);
            var resourceName = helper.IsCyrillic ? "nextTasksEtalon_ru.pilotcfx" : "nextTasksEtalon_en.pilotcfx";
            var configuration = GetConfiguration(resourceName);
            var metadataToMerge = configuration.Metadata;
            // LINQ Max throws on an empty sequence, so this needs at least one existing type. If
            // existing ids reach 57, incoming types are numbered from 58.
            var maxTypeId = metadata.Types.Max(x => x.Id);
            var maxTypeSort = metadata.Types.Max(x => x.Sort);
            // Renumbering must come before merging, so that no added type id equals an existing
            // one.
            PrepareMetadataToMerge(metadataToMerge, maxTypeId + 1, maxTypeSort + 1);
            MergeMetadata(metadataToMerge, metadata);
            metadata.Version++;
            await metadataUpdater.UpdateAsync(metadata);

            const string tasksFiltersFeatureKey = "TasksFilters-deab09c1-2276-457b-a59b-5682baec43c7";
            var revokedGuid = SystemStates.TASK_REVOKED_STATE_ID;
            var noneGuid = SystemStates.NONE_STATE_ID;

            // Each line holds a display title, a pipe, then a filter expression. The revoked and
            // none state ids are interpolated into the expressions, and each line ends with CRLF.
            var filtersConfiguration = 
                helper.IsCyrillic 
                ? $"Актуальные|\" →attribute actualFor: me;\"\r\n" +
                  $"Выданные|\" →attribute actualFor: me; →attribute initiator: me;\"\r\n" +
                  $"Полученные|\" →attribute actualFor: me; →attribute executor: me;\"\r\n" +
                  $"Просроченные|\" →attribute actualFor: me; →attribute deadlineDate: <today;\"\r\n" +
                  $"Вы в ответственных|\" →attribute actualFor: me; →attribute responsible: me;\"\r\n" +
                  $"Вы в аудиторах|\" →attribute auditors: me; →attribute dateOfAssignment: →set; -→attribute dateOfCompletion: →set; -→attribute state: {revokedGuid};\"\r\n" +
                  $"Отозванные| →attribute state: {revokedGuid}; my;\r\n" +
                  $"Все| my; -→attribute state: {noneGuid};\r\n"
                 : $"Actual|\" →attribute actualFor: me;\"\r\n" +
                   $"Outcoming|\" →attribute actualFor: me; →attribute initiator: me;\"\r\n" +
                   $"Incoming|\" →attribute actualFor: me; →attribute executor: me;\"\r\n" +
                   $"Outdated|\" →attribute actualFor: me; →attribute deadlineDate: <today;\"\r\n" +
                   $"You are responsible|\" →attribute actualFor: me; →attribute responsible: me;\"\r\n" +
                   $"You are an auditor|\" →attribute auditors: me; →attribute dateOfAssignment: →set; -→attribute dateOfCompletion: →set; -→attribute state: {revokedGuid};\"\r\n" +
                   $"Revoked| →attribute state: {revokedGuid}; my;\r\n" +
                   $"All| my; -→attribute state: {noneGuid};\r\n";

            var allSettingsCollections = await settingAllSelector.SelectAsync();
            // Only direct children of unit 0 are visited; departments nested deeper are not
            // updated.
            var rootOrgUnit = await orgUnitSelectorFinder.FindAsync(0);
            foreach (var orgUnitId in rootOrgUnit.Children)
            {
                var orgUnit = await orgUnitSelectorFinder.FindAsync(orgUnitId);
                var type = orgUnit.Kind;
                if (type != OrgUnitKind.Department) 
                    continue;

                var key = SettingsHelper.GetUserKeyByOrganisationUnitId(orgUnitId);
                // Stored settings are loaded only when their key already exists; otherwise an
                // empty collection is written, which creates settings for that department.
                var settingsCollection = allSettingsCollections.Contains(key)
                    ? await settingSelector.SelectAsync(key)
                    : new DSettingsCollection();

                // The indexer overwrites any filter value already stored under this key.
                settingsCollection.Values[tasksFiltersFeatureKey] = filtersConfiguration;
                await settingsUpdater.UpdateAsync(key, settingsCollection);
            }
        }

        /// <summary>
        /// Appends the source types; an existing type whose name matches case-insensitively gets a
        /// "_renamed" suffix. Only the first such match is renamed.
        /// </summary>
        private void MergeMetadata(DMetadata from, DMetadata to)
        {
            foreach (var type in from.Types)
            {
                var conflictType = to.Types.FirstOrDefault(x => x.Name.Equals(type.Name, StringComparison.OrdinalIgnoreCase));
                if (conflictType != null)
                    conflictType.Name = $"{conflictType.Name}_renamed"; // conflict resolution

                to.Types.Add(type);
            }

            foreach (var fromState in from.UserStates)
            {
                // User states are matched by id. A state with a different id but the same name is
                // renamed, so the incoming name can be used.
                var exceptState = to.UserStates.FirstOrDefault(x => x.Id == fromState.Id);
                var conflictState = to.UserStates.FirstOrDefault(x => x.Id != fromState.Id && x.Name.Equals(fromState.Name, StringComparison.OrdinalIgnoreCase));
                if (conflictState != null)
                {
                    conflictState.Name = $"{conflictState.Name}_renamed";
                }

                if (exceptState == null)
                {
                    to.UserStates.Add(fromState);
                }
                else
                {
                    exceptState.Name = fromState.Name;
                    exceptState.Title = fromState.Title;
                    exceptState.IsCompletionState = fromState.IsCompletionState;
                    exceptState.Color = fromState.Color;
                    exceptState.Icon = fromState.Icon;
                    exceptState.IsDeleted = fromState.IsDeleted;
                }
            }

            // State machines and automation entries are appended with no duplicate or conflict
            // checks.
            foreach (var machine in from.StateMachines)
            {
                to.StateMachines.Add(machine);
            }

            to.AutomationConfig.AddRange(from.AutomationConfig);
        }

        /// <summary>
        /// Gives the incoming types new consecutive ids, assigned in ascending order of the old
        /// ids, and new consecutive sort values. Example: ids 3, 7 and 9 with minTypeId 58 become
        /// 58, 59 and 60, and a child reference to 7 becomes 59.
        /// </summary>
        private void PrepareMetadataToMerge(DMetadata metadata, int minTypeId, int minTypeSort)
        {
            // The whole old-to-new map is built before any id is rewritten, so child references
            // can still be looked up by old id. A child id with no matching type makes the lookup
            // throw KeyNotFoundException.
            var mapping = new Dictionary<int, int>();
            var types = metadata.Types.OrderBy(x => x.Id).ToList();
            foreach (var type in types)
            {
                mapping[type.Id] = minTypeId++;
            }

            foreach (var type in metadata.Types)
            {
                type.Id = mapping[type.Id];
                for (var i = 0; i < type.Children.Count; i++)
                {
                    type.Children[i] = mapping[type.Children[i]];
                }
            }

            // Sort values are reassigned in the existing sort order, which keeps the relative
            // order but starts after the current maximum.
            var sortedTypes = metadata.Types.OrderBy(x => x.Sort).ToList();
            foreach (var type in sortedTypes)
            {
                type.Sort = minTypeSort++;
            }
        }

        private SConfiguration GetConfiguration(string resourceName)
        {
            var conf = new XmlSerializer(typeof(SConfiguration));
            using (var stream = GetResourceStream(typeof(S20190712).Assembly, resourceName))
            using (var reader = XmlReader.Create(stream))
            {
                return (SConfiguration)conf.Deserialize(reader);
            }
        }

        private Stream GetResourceStream(Assembly assembly, string resourceName)
        {
            // EndsWith matches the resource name regardless of its namespace prefix. First throws
            // if no resource matches.
            var name = assembly.GetManifestResourceNames()
                .First(x => x.EndsWith(resourceName));

            return assembly.GetManifestResourceStream(name);
        }
    }
}
