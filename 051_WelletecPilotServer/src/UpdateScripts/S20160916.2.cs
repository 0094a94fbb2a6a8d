/*
 * Adds two object types to the metadata, a task template folder and a task template, then raises
 * the metadata version and saves it. GetTaskTemplateTypes builds both types with ids and sort
 * positions one past the current maxima, and advances those maxima through its ref arguments. It
 * also lets the folder contain both folders and templates. UpdateMainAsync skips any built type
 * whose name is already present, so a rerun does not duplicate them.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20160916 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20160916;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new MetadataSelector(connection.AsConnectionPool()))
            using (var updater = new MetadataUpdater(connection))
            {
                var metadata = await selector.SelectAsync();

                if (metadata == null)
                {
                    throw new Exception("Failed to read metadata.");
                }

                // Max throws on an empty Types list. Example: a largest Id of 40 and a largest
                // Sort of 12 give the folder Id 41 and Sort 13, and the template Id 42 and Sort
                // 14.
                var lastTypeId = metadata.Types.Max(t => t.Id);
                var currentSort = metadata.Types.Max(t => t.Sort);
                foreach (var type in GetTaskTemplateTypes(ref currentSort, ref lastTypeId))
                {
                    // The duplicate check is by Name only; a skipped type has still used up its Id
                    // and Sort.
                    if (metadata.Types.Any(x=>x.Name==type.Name))
                        continue;
                    metadata.Types.Add(type);
                }

                // The version is raised even when both types were skipped.
                metadata.Version++;
                await updater.UpdateAsync(metadata);
            }
        }

        /// <summary>
        /// Returns the folder first and the template second; currentSort and lastTypeId come back
        /// advanced by two.
        /// </summary>
        public static IEnumerable<MType> GetTaskTemplateTypes(ref int currentSort, ref int lastTypeId)
        {
            var taskTemplateFolder = new MType
            {
                Title = "Task template folder",
                Name = "Task_template_folder_A0A09765-E6FB-4272-87EE-37793283DBC5",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.Object,
                HasFiles = false,
                Icon = IconLoader.LoadIcon("task_template_folder.svg")
            };
            taskTemplateFolder.Attributes.Add(
                new MAttribute
                {
                    Title = "Name",
                    Name = "Task_template_folder_name_DC250687-50D3-40E9-8B9A-71ACD01D50F7",
                    Type = MAttrType.String,
                    ShowInTree = true,
                    Obligatory = true
                });

            var taskTemplate = new MType
            {
                Title = "Task template",
                Name = "Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.Object,
                Icon = IconLoader.LoadIcon("task_template.svg")
            };
            taskTemplate.Attributes.Add(
                new MAttribute
                {
                    Title = "Name",
                    Name = "Task_template_name_CE25F101-E758-4A68-9F16-E73B72F39FBC",
                    Type = MAttrType.String,
                    ShowInTree = true,
                    Obligatory = true
                });
            // Optional string attribute flagged IsService and hidden from the tree, unlike the
            // obligatory Name attribute.
            taskTemplate.Attributes.Add(
                new MAttribute
                {
                    Title = "Template",
                    Name = "Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054",
                    Type = MAttrType.String,
                    ShowInTree = false,
                    Obligatory = false,
                    IsService = true,
                });

            // add to folder
            taskTemplateFolder.Children.Add(taskTemplateFolder.Id);
            // Together with the line above, this lets a folder hold both folders and templates, so
            // folders can nest.
            taskTemplateFolder.Children.Add(taskTemplate.Id);

            return new[] { taskTemplateFolder, taskTemplate };
        }
    }
}
