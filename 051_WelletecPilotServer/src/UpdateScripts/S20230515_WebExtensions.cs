/*
 * Adds a new custom metadata type, "WebExtension", as a child of the existing "Extension_folder"
 * type. It reads the whole metadata, builds the type with two string attributes, links it under
 * the folder type and writes the metadata back with its version raised by one. The id and sort
 * order are one above the current maximums. For example, if the highest type id is 57 and the
 * highest sort is 120, the new type gets id 58 and sort 121. The title is Russian when the
 * metadata is judged Cyrillic and English otherwise.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SQLite;
using Welletec.Pilot.Core.UpdateScripts.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    internal class S20230515_WebExtensions : DatabaseUpdateScript
    {
        public override int PragmaToVersion => 20230515;

        private readonly string WEB_EXTENSION_NAME = "Web Extension";
        private readonly string WEB_EXTENSION_NAME_RU = "Веб-расширение";
        private readonly string WEB_EXTENSION_TYPE_ICON = "web_extension.svg";

        public override async Task UpdateMainAsync(SQLiteConnection connection)
        {
            var connectionPool = connection.AsConnectionPool();
            using (var metadataUpdater = new MetadataUpdater(connection))
            using (var metadataSelector = new MetadataSelector(connectionPool))
            {
                // A null result stops the update before anything is written.
                var meta = await metadataSelector.SelectAsync();
                if (meta == null)
                    throw new Exception("Failed to read metadata.");

                var cyrillicHelper = new CyrillicHelper(meta);

                // Max throws on an empty type list, so the script needs at least one existing
                // type.
                var lastTypeId = meta.Types.Max(t => t.Id);
                var currentSort = meta.Types.Max(t => t.Sort);

                var web_extensionType = CreateWebExtensionType(currentSort, lastTypeId, cyrillicHelper.IsCyrillic);
                // First throws when no type has this name, and the update then fails before the
                // metadata is written.
                var extensionFolderType = meta.Types.First(t => t.Name == "Extension_folder");

                // The folder type stores its children by id, so only the new id is added here.
                extensionFolderType.Children.Add(web_extensionType.Id);
                meta.Types.Add(web_extensionType);
                // The version is raised before the single UpdateAsync call, so the new type and
                // the higher version are saved together.
                meta.Version++;
                await metadataUpdater.UpdateAsync(meta);
            }
        }

        private MType CreateWebExtensionType(int currentSort, int lastTypeId, bool isCyrillivEnv)
        {
            // The pre-increments change only the local parameter copies, so the caller's maximums
            // stay as they were.
            return new MType
            {
                Title = isCyrillivEnv ? WEB_EXTENSION_NAME_RU : WEB_EXTENSION_NAME,
                Name = "WebExtension",
                Sort = ++currentSort,
                Id = ++lastTypeId,
                Kind = TypeKind.Custom,
                Icon = IconLoader.LoadIcon(WEB_EXTENSION_TYPE_ICON),
                Attributes =
                {
                    new MAttribute
                    {
                        Title = "Name",
                        Name = "Extension_name 53522556-0749-46DE-913E-EDA195AD1299",
                        Type = MAttrType.String,
                        ShowInTree = true,
                        Obligatory = true
                    },
                    new MAttribute
                    {
                        Title = "Additional",
                        Name = "Extension_additional 9A428222-2031-4F5E-A367-C5BAA18DFCA5",
                        ShowInTree = true,
                        Type = MAttrType.String
                    }
                }
            };
        }
    }
}
