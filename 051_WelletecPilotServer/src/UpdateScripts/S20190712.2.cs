/*
 * Upgrades the database to version 20190712 by merging a bundled task configuration into the
 * stored metadata. It then writes a preset list of task filters into the settings of each user
 * unit that is a direct child of organization unit 0. UpdateMainAsync loads the current metadata
 * and picks a Russian or English template based on CyrillicHelper. It shifts the template's type
 * ids and sort values past the current maximums, merges the template into the metadata, raises the
 * version and saves. Renumbering must happen before merging, because merging adds the template
 * type objects to the target with whatever ids they hold at that moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    class S20190712 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20190712;

        public override async System.Threading.Tasks.Task UpdateMainAsync(System.Data.SQLite.SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var settingSelector = new SettingsSelector(connectionPool))
            using (var orgUnitSelectorFinder = new OrganizationUnitFinder(connectionPool))
            using (var settingAllSelector = new SettingsAllKeysSelector(connectionPool))
            using (var settingsUpdater = new SettingsUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connectionPool))
            using (var metadataUpdater = new MetadataUpdater(connection))
            {
                var metadata = await metadataSelector.SelectAsync();
                var cyrillicHelper = new CyrillicHelper(metadata);
                var templateName = cyrillicHelper.IsCyrillic ? "nextTasksEtalon_ru.pilotcfx" : "nextTasksEtalon_en.pilotcfx";
                var templateMetadata = GetConfiguration(templateName).Metadata;
                // Both maximums come from the existing types, so Max throws
                // InvalidOperationException if the metadata has no types. With a maximum id of 40,
                // the template types get ids 41, 42 and so on.
                var maxTypeId = metadata.Types.Max(x => x.Id);
                var maxTypeSort = metadata.Types.Max(x => x.Sort);
                PrepareMetadataToMerge(templateMetadata, maxTypeId + 1, maxTypeSort + 1);
                MergeMetadata(templateMetadata, metadata);
                // The version is raised only once, after all merging, so the whole update saves as
                // one metadata change.
                metadata.Version++;
                await metadataUpdater.UpdateAsync(metadata);

                string tasksFiltersFeatureKey = "TasksFilters-deab09c1-2276-457b-a59b-5682baec43c7";
                var revokedStateId = SystemStates.TASK_REVOKED_STATE_ID;
                var noneStateId = SystemStates.NONE_STATE_ID;
                
                // Each line holds a display name, a pipe and a filter expression. Both branches
                // build the same eight entries with identical expressions and differ only in the
                // names. The revoked and none state ids are spliced into the expressions.
                string filtersConfiguration;
                if (cyrillicHelper.IsCyrillic)
                    filtersConfiguration =
                        "Актуальные|\" →attribute actualFor: me;\"\r\n" +
                        "Выданные|\" →attribute actualFor: me; →attribute initiator: me;\"\r\n" +
                        "Полученные|\" →attribute actualFor: me; →attribute executor: me;\"\r\n" +
                        "Просроченные|\" →attribute actualFor: me; →attribute deadlineDate: <today;\"\r\n" +
                        "Вы в ответственных|\" →attribute actualFor: me; →attribute responsible: me;\"\r\n" +
                        "Вы в аудиторах|\" →attribute auditors: me; →attribute dateOfAssignment: →set; -→attribute dateOfCompletion: →set; -→attribute state: " + revokedStateId + ";\"\r\n" +
                        "Отозванные| →attribute state: " + revokedStateId + "; my;\r\n" +
                        "Все| my; -→attribute state: " + noneStateId + ";\r\n";
                else
                    filtersConfiguration =
                        "Actual|\" →attribute actualFor: me;\"\r\n" +
                        "Outcoming|\" →attribute actualFor: me; →attribute initiator: me;\"\r\n" +
                        "Incoming|\" →attribute actualFor: me; →attribute executor: me;\"\r\n" +
                        "Outdated|\" →attribute actualFor: me; →attribute deadlineDate: <today;\"\r\n" +
                        "You are responsible|\" →attribute actualFor: me; →attribute responsible: me;\"\r\n" +
                        "You are an auditor|\" →attribute auditors: me; →attribute dateOfAssignment: →set; -→attribute dateOfCompletion: →set; -→attribute state: " + revokedStateId + ";\"\r\n" +
                        "Revoked| →attribute state: " + revokedStateId + "; my;\r\n" +
                        "All| my; -→attribute state: " + noneStateId + ";\r\n";
                // The list of existing settings keys is read once and is used below to choose
                // between loading a user's stored settings and starting from an empty collection.
                var allSettingsCollections = await settingAllSelector.SelectAsync();
                // Only the direct children of unit 0 are visited, and of those only units of kind
                // User. Users nested deeper are not reached by this loop.
                var organizationUnitRootChildrenInfo = await orgUnitSelectorFinder.FindAsync(0);
                foreach (var orgUnitId in organizationUnitRootChildrenInfo.Children)
                {
                    var organizationUnitInfo = await orgUnitSelectorFinder.FindAsync(orgUnitId);
                    if (!organizationUnitInfo.Kind.Equals(DataClasses.OrgUnitKind.User)) continue;
                    var settingCollectionKey = SettingsHelper.GetUserKeyByOrganisationUnitId(orgUnitId);
                    var settings = allSettingsCollections.Contains(settingCollectionKey)
                        ? await settingSelector.SelectAsync(settingCollectionKey)
                        : new DSettingsCollection();

                    // Assigning through the indexer replaces any earlier value under this key and
                    // leaves the user's other settings as they were.
                    settings.Values[tasksFiltersFeatureKey] = filtersConfiguration;

                    await settingsUpdater.UpdateAsync(settingCollectionKey, settings);
                }
            }
        }

        /// <summary>
        /// Types and state machines from the template are added as they are, and automation entries
        /// are appended. States are matched by id, so the template's ids decide whether a state is
        /// overwritten or added.
        /// </summary>
        private void MergeMetadata(DMetadata from, DMetadata to)
        {
            foreach (var type in from.Types)
            {
                // The name match ignores case, and only the first match is renamed. An existing
                // "Task" meeting a template "task" becomes "Task_renamed" before the template type
                // is added.
                var existedType = to.Types.FirstOrDefault(x => x.Name.Equals(type.Name, StringComparison.OrdinalIgnoreCase));
                if (existedType != null)
                    existedType.Name += "_renamed";
                to.Types.Add(type);
            }
            
            foreach (var fromState in from.UserStates)
            {
                var toState = to.UserStates.FirstOrDefault(x => x.Id == fromState.Id);

                // Another state that uses the incoming name under a different id is renamed first.
                // This stops two states from sharing a name after the update.
                var existedState = to.UserStates.FirstOrDefault(x => x.Id != fromState.Id && x.Name.Equals(fromState.Name, StringComparison.OrdinalIgnoreCase));
                if (existedState != null)
                    existedState.Name += "_renamed";

                if (toState == null)
                {
                    to.UserStates.Add(fromState);
                }
                else
                {
                    // A state with the same id is updated field by field rather than replaced, so
                    // the existing object stays in the list.
                    toState.Name = fromState.Name;
                    toState.Title = fromState.Title;
                    toState.IsCompletionState = fromState.IsCompletionState;
                    toState.Color = fromState.Color;
                    toState.Icon = fromState.Icon;
                    toState.IsDeleted = fromState.IsDeleted;
                }
            }

            // State machines and automation entries are appended without checking for entries that
            // already exist.
            foreach (var stateMachine in from.StateMachines)
            {
                to.StateMachines.Add(stateMachine);
            }

            to.AutomationConfig.AddRange(from.AutomationConfig);
        }

        /// <summary>
        /// Ids are reassigned in ascending order starting at minTypeId. With template ids 3 and 7
        /// and minTypeId 41, 3 becomes 41 and 7 becomes 42.
        /// </summary>
        private void PrepareMetadataToMerge(DMetadata metadata, int minTypeId, int minTypeSort)
        {
            var typeMap = new Dictionary<int, int>();
            foreach (var type in metadata.Types.OrderBy(x => x.Id).ToList())
            {
                typeMap[type.Id] = minTypeId++;
            }

            foreach (var type in metadata.Types)
            {
                type.Id = typeMap[type.Id];
                // Child references are rewritten through the same map. A child id that is not a
                // template type id throws KeyNotFoundException.
                for (var i = 0; i < type.Children.Count; i++)
                {
                    type.Children[i] = typeMap[type.Children[i]];
                }
            }

            // Sort values are renumbered in their current order, so the relative ordering is kept.
            // Sorts 10 and 20 with minTypeSort 15 become 15 and 16.
            foreach (var type in metadata.Types.OrderBy(x => x.Sort).ToList())
            {
                type.Sort = minTypeSort++;
            }
        }

        private SConfiguration GetConfiguration(string resourceName)
        {
            // The template resource is parsed as XML into an SConfiguration, and only its Metadata
            // is used by the caller.
            var serializer = new XmlSerializer(typeof(SConfiguration));
            using (var resourceStream = GetResourceStream(typeof(ServerObject).Assembly, resourceName))
            using (var reader = System.Xml.XmlReader.Create(resourceStream))
                return (SConfiguration)serializer.Deserialize(reader);
        }
        
        private Stream GetResourceStream(Assembly assembly, string resourceName)
        {
            var names = assembly.GetManifestResourceNames();
            // The resource is found by suffix, so the first manifest name ending with the given
            // file name wins. First throws InvalidOperationException when no name ends with it.
            return assembly.GetManifestResourceStream(names.First(x => x.EndsWith(resourceName)));
        }
    }
}
