/*
 * Adds the task template folder and task template types to the stored metadata. New ids and sort
 * positions start after the current maximums. A built type is added only if no type with the same
 * name exists. The metadata version is raised and saved in every run.
 */
namespace Welletec.Pilot.Server.UpdateScripts
{
    using Core.UpdateScripts;
    using DataClasses;
    using DataModifier;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    using System.Threading.Tasks;

    internal class S20160916 : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20160916;

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            using (var selector = new MetadataSelector(connection.AsConnectionPool()))
            using (var updater = new MetadataUpdater(connection))
            {
                var meta = await selector.SelectAsync();
                if (meta == null)
                    throw new System.Exception("Failed to read metadata.");

                // Max throws InvalidOperationException when Types is empty, so at least one type
                // must already exist.
                var lastTypeId = meta.Types.Max(t => t.Id);
                var currentSort = meta.Types.Max(t => t.Sort);
                // Both counters advance even for types later skipped as duplicates. With max id 40
                // and max sort 12, the folder gets id 41 and sort 13, and the template gets id 42
                // and sort 14.
                var pluginTypes = GetTaskTemplateTypes(ref currentSort, ref lastTypeId);
                foreach (var type in pluginTypes)
                {
                    if (meta.Types.Any(x => x.Name == type.Name))
                        continue;

                    meta.Types.Add(type);
                }

                meta.Version++;
                await updater.UpdateAsync(meta);
            }
        }

        /// <summary>
        /// Each call advances both counters by two through the refs, so callers that build further
        /// types afterwards get fresh values.
        /// </summary>
        public static IEnumerable<MType> GetTaskTemplateTypes(ref int currentSort, ref int lastTypeId)
        {
            var templateTypeFolder = new MType
            {
                Title = "Task template folder",
                Name = "Task_template_folder_A0A09765-E6FB-4272-87EE-37793283DBC5",
                Sort = (++currentSort),
                Id = (++lastTypeId),
                Kind = TypeKind.System,
                HasFiles = false,
                Icon = IconLoader.LoadIcon("task_template_folder.svg"),
            };
            templateTypeFolder.Attributes.Add(new MAttribute { Title = "Name", Name = "Task_template_folder_name_DC250687-50D3-40E9-8B9A-71ACD01D50F7", Type = MAttrType.String, ShowInTree = true, Obligatory = true });

            var templateType = new MType
            {
                Title = "Task template",
                Name = "Task_template_05339782-CCBA-4786-80C3-0F6C7E0EF3C5",
                Sort = (++currentSort),
                Id = (++lastTypeId),
                Kind = TypeKind.System,
                Icon = IconLoader.LoadIcon("task_template.svg"),
            };
            templateType.Attributes.Add(new MAttribute { Title = "Name", Name = "Task_template_name_CE25F101-E758-4A68-9F16-E73B72F39FBC", Type = MAttrType.String, ShowInTree = true, Obligatory = true });
            // The template value attribute is optional, hidden from the tree and flagged
            // IsService, unlike the two mandatory name attributes.
            templateType.Attributes.Add(new MAttribute { Title = "Template", Name = "Task_template_value_3C190DF3-3644-47F4-AF64-45C140207054", Type = MAttrType.String, ShowInTree = false, Obligatory = false, IsService = true });

            // The folder type lists its own id and the template type's id in Children.
            templateTypeFolder.Children.Add(templateTypeFolder.Id);
            templateTypeFolder.Children.Add(templateType.Id);
            return new[] { templateTypeFolder, templateType };
        }
    }
}
